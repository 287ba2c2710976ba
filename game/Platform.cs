/*
 * Drives one Unity tile: picks which tile prefab to load, finds its child objects, colors or skins
 * them, and animates the tile each frame. Make must run before the ordering, skin, color and hit
 * methods, because they read the renderers, materials and particle modules it stores. Update
 * builds one position from the fly-in, the side-to-side motion and the sink, and writes it once
 * per frame, only while Time.timeScale is about 1. Hit is the landing reaction: effects,
 * darkening, sink, perfect particles, then calls back into Spawner. The static type and
 * currentOrder are shared by every tile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Platform : MonoBehaviour {

	/// <summary>
	/// Shared by all tiles and set as a side effect of GetDefault; Make and GetColor compare it
	/// with the enum's default value to decide whether the combo ring exists and whether the color
	/// comes from the sprite.
	/// </summary>
	public static PLATFORM_TYPE type = PLATFORM_TYPE.Platform;
	/// <summary>
	/// Sorting-order counter shared by all tiles. Each neon SetOrdering call lowers it by 2 and
	/// puts it back to 100 once it drops below 50. For example, from 50 the next call gives 48 and
	/// resets to 100. Non-clone tiles therefore get orders from 50 to 100, and clones get a fixed
	/// 48/49 below them.
	/// </summary>
	public static int currentOrder = 100;
	[HideInInspector]
	public bool forward;
	private bool isMoving = false;
	/// <summary>
	/// Number of fake tiles lying at or left of this tile in the sorted list; SwitchPosition walks
	/// it up and down.
	/// </summary>
	private int order = 0;
	/// <summary>
	/// Index in fakeTiles of the tile that the next SwitchPosition swaps places with.
	/// </summary>
	private int fakeOrder = 0;
	/// <summary>
	/// Counts down from 1 at 7 per second, so a sink lasts about 0.14 s.
	/// </summary>
	private float sinkTime = 0f;
	public AnimationCurve curve;
	public AnimationCurve curve_moving;
	/// <summary>
	/// Counts down from 1 while the tile flies back to flyEndPosition; below zero, Update snaps it
	/// to the end.
	/// </summary>
	private float flyTime = 0f;
	private Vector3 flyStartPosition;
	private Vector3 flyEndPosition;
	[HideInInspector]
	public float center;
	[HideInInspector]
	public float distance;
	[HideInInspector]
	private float currentTime = 0f;
	private float movingTime;
	private float sag;
	private Transform container;
	private bool isClone = false;
	[HideInInspector]
	public GameObject sq;
	[HideInInspector]
	public Material[] ma;
	[HideInInspector]
	public SpriteRenderer[] sr;
	private Color fireColor = Color.black;
	[HideInInspector]
	public Animator anim;
	[HideInInspector]
	public ParticleSystem ps;
	[HideInInspector]
	public ParticleSystem.EmissionModule psEmi;
	[HideInInspector]
	public ParticleSystem.MainModule psMain;
	[HideInInspector]
	public ParticleSystem.SizeOverLifetimeModule psSize;
	[HideInInspector]
	public LineBreak text;
	[HideInInspector]
	public SpriteRenderer topFire;
	[HideInInspector]
	public HitShadowAnim hitShadow;
	[HideInInspector]
	public SpriteRenderer hitShadowSprite;
	[HideInInspector]
	public ParticleSystemRenderer psRenderer;
	[HideInInspector]
	public GameObject combo;
	[HideInInspector]
	public Material comboMa;

	/// <summary>
	/// Also sets the static type before loading "Platform/&lt;type&gt;" from Resources. The neon
	/// flag wins over the theme check.
	/// </summary>
	public static GameObject GetDefault() {
		if (RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
			type = PLATFORM_TYPE.PlatformNew;
		} else {
			if (Spawner.s.themeId == 6 || Spawner.s.themeId == 7) {
				type = PLATFORM_TYPE.Platform7;
			} else {
				type = PLATFORM_TYPE.Platform;
			}
		}
		return Resources.Load<GameObject> ("Platform/" + type.ToString ());
	}

	private Vector3 move = new Vector3 (0.1f, 0f, 0f);
	private bool forwardFake = true;
	private List<GameObject> fakeTiles = new List<GameObject>();
	public void ClearFakeTiles() {
		fakeTiles.Clear ();
	}
	public void AddFakeTiles(GameObject fakeTile) {
		fakeTiles.Add (fakeTile);
	}
		
	/// <summary>
	/// Looks children up by fixed paths under Container/Square. A clone gets a different tag, a
	/// collider 0.3 narrower along x, and loses its text, particles, animator and hit shadow. It is
	/// then deactivated.
	/// </summary>
	public void Make(bool isClone = false) {
		this.isClone = isClone;
		sq = transform.Find ("Container/Square").gameObject;
        ps = sq.transform.Find("PS").GetComponent<ParticleSystem>();
		psRenderer = ps.transform.GetComponent<ParticleSystemRenderer>();
        if (type == default(PLATFORM_TYPE))
        {
            // Only this prefab type has a Combo child, and its second material is the one
            // ComboEffect fades.
            combo = sq.transform.Find("Combo").gameObject;
            comboMa = combo.GetComponent<MeshRenderer>().materials[1];
        }
		if (RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
			ma = new Material[2];
			ma [0] = sq.transform.Find ("TOP1").GetComponent<SpriteRenderer> ().material;
			ma [1] = sq.transform.Find ("TOP2").GetComponent<SpriteRenderer> ().material;
			sr = new SpriteRenderer[2];
			sr[0] = sq.transform.Find("TOP1").GetComponent<SpriteRenderer>();
			sr[1] = sq.transform.Find("TOP2").GetComponent<SpriteRenderer>();
		} else {
			if (sq.transform.Find ("Obj/Stroke") != null) {
				ma = sq.transform.Find ("Obj/Color").GetComponent<MeshRenderer> ().materials;
				// Joins the color and stroke materials into one array, dropping duplicates, so
				// SetColor tints both meshes.
				ma = ma.Union (sq.transform.Find ("Obj/Stroke").GetComponent<MeshRenderer>().materials).ToArray();
			} else {
				ma = sq.GetComponent<MeshRenderer> ().materials;
			}
		}
        
		anim = sq.transform.Find ("Perfect").GetComponent<Animator> ();
		text = transform.Find ("Container/Text").GetComponent<LineBreak>();
		hitShadow = sq.transform.Find("HitShadow").GetComponent<HitShadowAnim>();
		hitShadowSprite = hitShadow.transform.GetComponent<SpriteRenderer>();
		if (sq.transform.Find ("TOP-FIRE") != null) {
			topFire = sq.transform.Find ("TOP-FIRE").GetComponent<SpriteRenderer> ();
		}
		if (!this.isClone) {
			// The name is the block count at creation; Hit compares it with the star's grandparent
			// name.
			gameObject.name = Spawner.s.blockList.Count.ToString ();
			psMain = ps.main;
			psSize = ps.sizeOverLifetime;
			psEmi = ps.emission;
		} else {
			sq.tag = "BlockClone";
			if (topFire != null) {
				topFire.gameObject.SetActive (true);
			}
			sq.GetComponent<BoxCollider> ().size -= Vector3.right * 0.3f;
			Object.Destroy (text.gameObject);
			Object.Destroy (ps.gameObject);
			Object.Destroy (anim.gameObject);
			Object.Destroy (hitShadow.gameObject);
			// In non-neon mode a clone shows only the color mesh, using the stroke's material
			// without emission. ma is then narrowed to that mesh, so later tints reach only it.
			if (sq.transform.Find ("Obj/Stroke") != null && !RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
				 sq.transform.Find ("Obj/Stroke").gameObject.SetActive (false);
				sq.transform.Find ("Obj/Color").GetComponent<MeshRenderer> ().material = sq.transform.Find ("Obj/Stroke").GetComponent<MeshRenderer> ().material;
				sq.transform.Find ("Obj/Color").GetComponent<MeshRenderer> ().material.DisableKeyword ("_EMISSION");
				ma = sq.transform.Find ("Obj/Color").GetComponent<MeshRenderer> ().materials;
			}
			gameObject.SetActive (false);
		}

	}

	/// <summary>
	/// Does something only in neon mode, where sr was filled by Make.
	/// </summary>
	public void SetOrdering(bool isClone = false) {
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles)){
            currentOrder -= 2;
            if(currentOrder < 50)
            {
                currentOrder = 100;
            }
            sr[0].sortingOrder = currentOrder;
            sr[1].sortingOrder = currentOrder+1;
			if (isClone) {
				sr [0].sortingOrder = 48;
				sr [1].sortingOrder = 49;
			}
		}

	}

	public void SetEffectTexture(SkinSet skin) {
		if (RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
			if(hitShadowSprite != null)
			{
				hitShadowSprite.sprite = skin.shadowSprite;
			}
            if(psRenderer != null)
            {
                psRenderer.material.SetTexture("_MainTex", skin.psTexture);
            }			
		}
	}
		
	/// <summary>
	/// In neon mode, id 0 replaces the base sprite only when the second layer is hidden, so a
	/// running cross-fade is not cut. Any other id loads the new sprite into the second layer and
	/// shows it, ready for SwitchColor and Reset.
	/// </summary>
	public void SetSkin(SkinSet skin, int id = 0) {
		if (!RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
			for (int i = 0; i < ma.Length; i++) {
				ma [i].color = skin.blockColor;
			}
		} else {
			if (id == 0) {
				if (!sr[1].gameObject.activeSelf) {
					sr[0].sprite = skin.blockSprite;
				}
			} else {
				sr[1].sprite = skin.blockSprite;
				sr[1].gameObject.SetActive (true);
			}
		}
	}

	/// <summary>
	/// Ends a cross-fade by moving the incoming sprite onto the base layer at full opacity and
	/// hiding the top layer. Uses sr, which Make fills only with the neon flag on.
	/// </summary>
	public void Reset() {
		sr [0].sprite = sr [1].sprite;
		Color white = Color.white;
		white.a = 1.0f;
		sr[0].color = white;
		sr [1].gameObject.SetActive (false);
	}

	/// <summary>
	/// Cross-fades the two layers; t = 0.25 gives the base alpha 0.75 and the top alpha 0.25.
	/// </summary>
	public void SwitchColor(float t) {
		Color white = Color.white;
		white.a = 1f - t;
		sr[0].color = white;
		white.a = t;
		sr[1].color = white;
	}

	public void SetColor(Color c) {
		if (!RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
			for (int i = 0; i < ma.Length; i++) {
				ma [i].color = c;
			}
		}
	}

	/// <summary>
	/// Falls back to black when the tile has no materials.
	/// </summary>
	public Color GetColor() {
		if (type == default(PLATFORM_TYPE)) {
			return sr [0].color;	
		}
		if (ma.Length > 0) {
			return ma [0].color;
		} else {
			return Color.black;
		}
	}

	void Start () {
		// Sag depth is read once here; Update scales the sink curve by it.
		sag = RemoteCfg.GetFloat (RemoteCfg.Key.Tile_Sag);
		container = transform.Find("Container");
	}

	/// <summary>
	/// Clones never move. With fake-tile swapping on, a clone's fire sprite shows at alpha 0.7 when
	/// asked to move and 0.35 otherwise. Dividing by the ball's time scale makes a faster ball give
	/// a shorter sweep.
	/// </summary>
	public void Moving(bool isMoving, int movingtype = 0, bool isForward = false, bool isPingPong = false) {
		if (isClone) {
			if (RemoteCfg.GetBool (RemoteCfg.Key.Tile_Enable_SwapFakeTiles)) {
				Color tempColor = topFire.color;
				if (isMoving) {
					tempColor.a = 0.7f;
				} else {
					tempColor.a = 0.35f;
				}
				topFire.color = tempColor;
			}
			isMoving = false;
		}
		this.isMoving = isMoving;
		forward = isForward;
		movingTime = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_MovingTime) / Ball.b.timeScale;
		// Ping-pong swings 3 units about the current x; otherwise the sweep is centered on 0 with
		// Spawner's distance.
		if (isPingPong) {
			center = transform.position.x;
			distance = 3f;
		} else {
			center = 0;
			distance = Spawner.s.distance_MinMax4[1];
		}
		// Type 0 starts at a random phase and 1 at the start. Type 2 copies the last moving tile's
		// phase and direction so they move together; any other value mirrors it. With no last
		// moving tile, types 2 and up keep the previous phase.
		if (movingtype == 0) {
			currentTime = Random.Range(0f, 100f)/100f;
		} else if (movingtype == 1) {
			currentTime = 0;
		} else if (movingtype == 2) {
			if(Spawner.s.lastMovingObject != null)
			{
				currentTime = Spawner.s.lastMovingObject.currentTime;
				forward = Spawner.s.lastMovingObject.forward;
			}
			
		} else {
			if(Spawner.s.lastMovingObject != null)
			{
				currentTime = 1f - Spawner.s.lastMovingObject.currentTime;
				forward = !Spawner.s.lastMovingObject.forward;
			}		
		}
        if (isMoving) {
            Vector3 temp = transform.position;
            // Example: a curve value of 0.5 with distance 3 and center 2 puts the tile at x = 3.5.
            temp.x = curve_moving.Evaluate(currentTime) * distance + center;
            transform.position = temp;
        }
		if (RemoteCfg.GetBool (RemoteCfg.Key.Tile_Enable_SwapFakeTiles) && fakeTiles.Count > 0) {
			if (gameObject.activeSelf) {
				// Sorts the fake tiles by x, then counts how many lie at or left of this tile to
				// set the starting order.
				fakeTiles.Sort(delegate(GameObject x, GameObject y)
				{
					return x.transform.position.x.CompareTo(y.transform.position.x);
				});
				order = 0;
				fakeOrder = 0;
				for (int i = 0; i < fakeTiles.Count; i++) {
					if (fakeTiles [i].transform.position.x > gameObject.transform.position.x) {
						break;
					}
					order++;
				}
			}
		}
    }

	/// <summary>
	/// Trades world positions with one fake tile, walking the sorted list forward and then back.
	/// With three fakes and order 1, the swap indices run 1, 2, 2, 1, 0, 0, 1. With one fake, the
	/// swap index stays at the value Moving set, so it swaps with the same tile each time.
	/// </summary>
	public void SwitchPosition() {
		if (RemoteCfg.GetBool (RemoteCfg.Key.Tile_Enable_SwapFakeTiles) && fakeTiles.Count > 0) {
			if (gameObject.activeSelf) {
				if (fakeTiles.Count > 1) {
					if (forwardFake) {
						if (order + 1 > fakeTiles.Count) {
							forwardFake = false;
						}
					} else {
						if (!forwardFake && order <= 0) {
							forwardFake = true;
						}
					}
					if (forwardFake) {
						fakeOrder = order;
						order++;
					} else {
						fakeOrder = order - 1;
						order--;
						
					}
				} else {
					order =  1;
				}

				Vector3 tempPos = transform.position;
				transform.position = fakeTiles [fakeOrder].transform.position;
				fakeTiles [fakeOrder].transform.position = tempPos;
			}
		}
	}

	void Update () {
        // At any other time scale, including pause, all tile motion stops.
        if (Mathf.Approximately(Time.timeScale, 1.0f))
        {
			Vector3 tempPos = transform.position;
            if (flyTime > 0f)
            {
                // Theme 77 rises from 10 units below at 3 per second; other themes come back from
                // 40 units ahead at 5 per second.
                if (Spawner.s.themeId == 77)
                {
                    flyTime -= Time.deltaTime * 3f;
                    tempPos = flyEndPosition + (Vector3.down * 10f) * Configuration.instance.defaultCurve.Evaluate(flyTime);
                }
                else
                {
                    flyTime -= Time.deltaTime * 5f;
                    tempPos = flyEndPosition + (Vector3.forward * 40f) * Configuration.instance.defaultCurve.Evaluate(flyTime);
                }
            }
            else if (flyTime < 0f)
            {
                tempPos = flyEndPosition;
                flyTime = 0f;
            }

            if (isMoving)
            {
                // The turn happens on the frame after the phase passes a bound, so the phase can
                // overshoot by one frame's step.
                if (forward && currentTime > 1.0f)
                {
                    forward = false;
                }
                else if (!forward && currentTime < 0.0f)
                {
                    forward = true;
                }

                if (forward)
                {
                    currentTime += Time.deltaTime / movingTime;
                    tempPos.x = curve_moving.Evaluate(currentTime) * distance + center;
                }
                else
                {
                    currentTime -= Time.deltaTime / movingTime;
                    // Going back, the curve is read at 1 - phase and negated, so the return is a
                    // mirrored sweep about the center.
                    tempPos.x = -1f * curve_moving.Evaluate(1 - currentTime) * distance + center;
                }
            }
            if (sinkTime > 0f)
            {
                sinkTime -= Time.deltaTime * 7f;
                // Sets y outright rather than offsetting it: y = curve(sinkTime) * sag.
                tempPos.y = curve.Evaluate(sinkTime) * sag;
            }
			if (RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
				// Neon tiles grow with distance from the camera. Lerp clamps the factor (z - 10 -
				// cameraZ) / 45 to 0..1. A tile 32.5 units ahead gets a factor of 0.5, so its z
				// scale is 1.5 and its container is pushed 2.5. Scale uses last frame's z, while
				// the container uses this frame's.
				transform.localScale = Util.SetPositionZ(transform.localScale, Mathf.Lerp(1f, 2f, (transform.position.z - 10 - Camera.main.transform.position.z) / 45f));
				container.localPosition = Util.SetPositionZ(container.localPosition, Mathf.Lerp(0f, 5f, ( tempPos.z - 10 - Camera.main.transform.position.z) / 45f));			
			}
            
            transform.position = tempPos;
        }
	}

	public void SinkEffect() {
		sinkTime = 1f;
	}

	/// <summary>
	/// Ignored once the game is in DIE. The current spot becomes the target and the tile jumps away
	/// at once, so Update brings it back.
	/// </summary>
	public void FlyEffect() {
        if (GameController.controller.game == GameStatus.DIE)
        {
            return;
        }
        flyTime = 1f;
        flyEndPosition = transform.position;
        if (Spawner.s.themeId == 77)
        {
            transform.position = transform.position + Vector3.down * 10;
        } else
        {
            transform.position = transform.position + Vector3.forward * 50;
        }
	}

	public void ClearText() {
		text.gameObject.SetActive (false);
		sq.transform.localScale = Spawner.s.blockScaleCurrent;
		anim.gameObject.SetActive(true);
	}

	/// <summary>
	/// Coroutine: slides the tile down or back for at most 0.3 s, or until it is deactivated. It
	/// then puts y at 0 and hides the tile.
	/// </summary>
	public IEnumerator Hide()
	{
		float circleTime = 0;
		float maxCircleTime = 0.3f;
		while (circleTime < maxCircleTime && gameObject.activeSelf)
		{
			circleTime += Time.deltaTime;		
			if (Spawner.s.themeId == 0)
			{	
				transform.position += Vector3.down * Time.deltaTime * 40f;
            }
			else
			{	
				transform.position += Vector3.back * Time.deltaTime * 30f;
            }
			yield return null;
		}
        transform.position = Util.SetPositionY(transform.position, 0f);
        gameObject.SetActive (false);
	}

	/// <summary>
	/// Clears the timers so a reused tile does not resume a half-done sink or fly.
	/// </summary>
	void OnDisable() {
		sinkTime = 0;
		flyTime = 0;
	}

	/// <summary>
	/// The step is taken from the first frame's deltaTime, so the length is fixed in frames: 0.5 s
	/// at 60 fps gives 30 frames. Across it the ring widens from 0.006 to 0.03 and its height runs
	/// 0.12 to 0.6. Its local y goes 8 to 40 and its alpha 155/255 to 0. A timer of 0 or less hides
	/// it at once.
	/// </summary>
	public IEnumerator ComboEffect(float timer = 0.5f) {
		Color tempColor = comboMa.GetColor("_TintColor");
		tempColor.a = 155f / 255f;
		comboMa.SetColor("_TintColor", tempColor);
		if (timer > 0){
			float circleTime = 0;
			float circleStep = Time.deltaTime / timer;
			while (circleTime < 1)
			{	
				circleTime += circleStep;
				float circleSize = Mathf.Lerp(0.006f, 0.03f, circleTime);
				combo.transform.localScale = new Vector3(circleSize, circleSize/0.006f * 0.12f, circleSize);
				Vector3 circlePos = new Vector3(0f, circleSize/0.006f * 8f, 0f);
				combo.transform.SetLocalPosition(circlePos);
				tempColor.a = Mathf.Lerp(155f, 0f, circleTime) / 255f;
				comboMa.SetColor("_TintColor", tempColor);
				yield return null;
			}
		}

		combo.SetActive (false);
	}

	/// <summary>
	/// Puts the ring back to the state ComboEffect's first frame expects; does nothing on tiles
	/// without a combo.
	/// </summary>
	public void ResetCombo() {
		if (combo != null) {
			combo.SetActive (true);
			combo.transform.localScale = new Vector3 (0.006f, 0.12f, 0.006f);
			Color tempColor = comboMa.GetColor ("_TintColor");
			tempColor.a = 155f / 255f;
			comboMa.SetColor ("_TintColor", tempColor);
			Vector3 circlePos = new Vector3 (0f, 8f, 0f);
			combo.transform.SetLocalPosition (circlePos);
		}
	}

	public void Hit(int perfectCount) {
		// Speeds the ball up only on the hit where the spawn count equals the configured score.
		if (Spawner.s.spawnCount == RemoteCfg.GetInt(RemoteCfg.Key.UpSpeedScore)) {
			Ball.b.UpSpeed ();
		}
		if (sq.transform.localScale.x > 10) {
			SoundManager.instance.PlayCheckPoint ();
		}
		if (text.gameObject.activeSelf) {
			
			text.StartHide ();
		}
		Spawner.s.ClearClone (transform.position.z);
		// All of this block, including darkening, sink and burn position, runs only for a score of
		// 0 or more.
		if (GameController.controller.score >= 0)
        {
            if (Ball.b.endlessMode == 0)
            {
				GameItems.instance.burnedEffect.gameObject.SetActive (false);
				GameItems.instance.brustEffect.gameObject.SetActive(true);
				GameItems.instance.brustEffect.transform.position = Util.SetPositionY(Ball.b.transCache.position, GameItems.instance.brustEffect.transform.position.y); 
				GameItems.instance.brustEffect.Play ();
            }
            else
            {
				GameItems.instance.burnedEffect.gameObject.SetActive (true);
				GameItems.instance.brustEffect.gameObject.SetActive(false);
				GameItems.instance.burnedEffect.transform.position = Util.SetPositionY(Ball.b.transCache.position, GameItems.instance.burnedEffect.transform.position.y); 
				GameItems.instance.burnedEffect.Play ();
			}

			if (topFire != null) {
				topFire.gameObject.SetActive (true);
				fireColor.a = Ball.b.endlessMode == 0 ? 0.3f : 0.7f;
				topFire.color = fireColor;
			}

			// Darkens toward black by 21%, or 45% for themes 6/7 or neon, when endlessMode is 0.
			// Otherwise by 90% for themes 6/7 and 70% for other themes. Example: (1, 0.5, 0) at
			// 21% becomes (0.79, 0.395, 0). SetColor ignores this in neon mode.
			if (Ball.b.endlessMode == 0) {
				if (Spawner.s.themeId != 6 && Spawner.s.themeId != 7 && !RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles)) {
					SetColor (Color.Lerp (GetColor (), Color.black, 0.21f));
				} else {
					SetColor (Color.Lerp (GetColor (), Color.black, 0.45f));
				}
			} else {
				if(Spawner.s.themeId == 6 || Spawner.s.themeId == 7) {
					SetColor (Color.Lerp (GetColor (), Color.black, 0.9f));
				} else {
					SetColor (Color.Lerp (GetColor (), Color.black, 0.7f));
				}

			}

            Spawner.s.burnPosition = this.transform.position.z;
			SinkEffect ();
			// The shadow animation plays only when the particle system isn't already playing.
			if (!ps.isPlaying) {
				hitShadow.ActiveAnim ();
			}

		}
		ps.gameObject.SetActive (false);
		if (perfectCount > 0) {
			Spawner.s.CenterPerfectEffect ();
		}
		// Example: a configured trigger of 5 gives 2, so a perfect count of 4 emits 2 particles at
		// size multiplier 3.5. Neon mode forces exactly one particle. Theme 8 never emits.
		int perfectTrigger = RemoteCfg.GetInt (RemoteCfg.Key.Tile_PerfectTrigger) - 3;
		
		if (RemoteCfg.GetBool (RemoteCfg.Key.Enable_NeonTiles)) {
			perfectCount = 1;
			perfectTrigger = 0;
		}

		if (perfectCount > perfectTrigger && Spawner.s.themeId != 8) {
			ps.gameObject.SetActive (true);
			psMain.maxParticles = perfectCount - perfectTrigger;
			if (Spawner.s.themeId != 8) {
				ParticleSystem.MinMaxCurve sizeCurve = psSize.size;
				if (psMain.maxParticles == 1) {
					sizeCurve.curveMultiplier = 3f;
				} else if (psMain.maxParticles == 2) {
					sizeCurve.curveMultiplier = 3.5f;
				} else {
					sizeCurve.curveMultiplier = 4f;
				}
				psSize.size = sizeCurve;
			}
			ps.Play ();
			
		}
		// The star counts as eaten only when it sits under this tile, matched by the tile's name.
		if (GameItems.instance.starManager.IsActive() && GameItems.instance.starManager.transform.parent != null && GameItems.instance.starManager.transform.parent.parent.gameObject.name == this.gameObject.name) {
			GameItems.instance.starManager.Eat ();
			SoundManager.instance.PlayCoins ();
		}
		Spawner.s.SwitchPosition (transform.position.z);

		if (combo != null) {
			if(combo.activeSelf)
				StartCoroutine (ComboEffect(0.5f));
		}
	}

}
