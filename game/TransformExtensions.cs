/*
 * Extension helpers on Transform that read and set position, scale and rotation, in world or local
 * space, for one axis or all at once. Single-axis setters read the whole vector, change one
 * component and assign it back, because Transform returns position and scale as Vector3 copies
 * that cannot be changed in place.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static Vector3 GetPosition(this Transform tf)
    {
        return tf.position;
    }

    public static float GetPosX(this Transform tf)
    {
        return tf.position.x;
    }
    public static float GetPosY(this Transform tf)
    {
        return tf.position.y;
    }
    public static float GetLocalPosY(this Transform tf)
    {
        return tf.localPosition.y;
    }
    /// <summary>
    /// Space.World, the default, sets position, and any other value sets localPosition.
    /// </summary>
    public static void SetPosition(this Transform tf, Vector3 pos, Space space = Space.World)
    {
        if (space == Space.World)
        {
            tf.position = pos;
        }
        else
        {
            tf.localPosition = pos;
        }
    }
    /// <summary>
    /// Writes world position with z replaced as well, so a call with only x and y moves the object
    /// to z 0.
    /// </summary>
    public static void SetPosition(this Transform tf, float x, float y, float z = 0)
    {
        Vector3 pos = tf.position;
        pos.x = x;
        pos.y = y;
        pos.z = z;
        tf.position = pos;
    }
    public static void SetX(this Transform tf, float x)
    {
        Vector3 pos = tf.position;
        pos.x = x;
        tf.position = pos;
    }
    public static void SetY(this Transform tf, float y)
    {
        Vector3 pos = tf.position;
        pos.y = y;
        tf.position = pos;
    }
    public static void SetLocalPosition(this Transform tf, Vector3 pos)
    {
        tf.localPosition = pos;
    }
    public static void SetLocalY(this Transform tf, float y)
    {
        Vector3 pos = tf.localPosition;
        pos.y = y;
        tf.localPosition = pos;
    }

    public static void SetLocalZ(this Transform tf, float z)
    {
        Vector3 pos = tf.localPosition;
        pos.z = z;
        tf.localPosition = pos;
    }

    public static Vector3 GetScale(this Transform tf)
    {
        return tf.localScale;
    }
    public static float GetScaleX(this Transform tf)
    {
        return tf.localScale.x;
    }
    public static float GetScaleY(this Transform tf)
    {
        return tf.localScale.y;
    }
    /// <summary>
    /// Uniform scale: 2 gives (2, 2, 2).
    /// </summary>
    public static void SetScale(this Transform tf, float scale)
    {
        tf.localScale = Vector3.one * scale;
    }
    public static void SetScale(this Transform tf, Vector3 scale)
    {
        tf.localScale = scale;
    }
    public static void SetScaleX(this Transform tf, float x)
    {
        Vector3 scale = tf.localScale;
        scale.x = x;
        tf.localScale = scale;
    }
    public static void SetScaleY(this Transform tf, float y)
    {
        Vector3 scale = tf.localScale;
        scale.y = y;
        tf.localScale = scale;
    }
    /// <summary>
    /// Sets z scale to 1, whatever its previous value.
    /// </summary>
    public static void SetScale(this Transform tf, float x, float y)
    {
        tf.localScale = new Vector3(x, y, 1);
    }
    public static Vector3 GetRotation(this Transform tf)
    {
        return tf.rotation.eulerAngles;
    }
    /// <summary>
    /// Space.Self sets localRotation, and any other value, including the default, sets world
    /// rotation.
    /// </summary>
    public static void SetRotation(this Transform tf, Vector3 rot, Space space = Space.World)
    {
        if (space == Space.Self)
        {
            tf.localRotation = Quaternion.Euler(rot);
        }
        else
        {
            tf.rotation = Quaternion.Euler(rot);
        }
    }
    /// <summary>
    /// Maps the z Euler angle from Unity's 0 to 360 range to -180 up to just under 180: 270 gives
    /// -90, 180 gives -180, and 90 stays 90.
    /// </summary>
    public static float GetRotation2D(this Transform tf, Space space = Space.World)
    {
        float z = space == Space.World ? tf.rotation.eulerAngles.z : tf.localRotation.eulerAngles.z;
        if (z >= 180)
        {
            z = z - 360;
        }
        return z;
    }
    /// <summary>
    /// Replaces the whole rotation with one about z alone, so any x or y rotation is cleared.
    /// </summary>
    public static void SetRotation2D(this Transform tf, float rot, Space space = Space.World)
    {
        if (space == Space.Self)
        {
            tf.localRotation = Quaternion.Euler(Vector3.forward * rot);
        }
        else
        {
            tf.rotation = Quaternion.Euler(Vector3.forward * rot);
        }
    }
}
