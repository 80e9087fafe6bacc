/*
 * Lets a physics box be picked up by hand or by crane, shot through the air, and dropped again. It
 * also colours and toggles the box's outline by part type and plays hit sounds with a limit on how
 * many can overlap. Start registers every instance in a shared static list and records the
 * Rigidbody settings. Release rebuilds those settings when a crane Grab has destroyed the body.
 * After SetShotInTheAir, the first hit on a conveyor or ExcludeFromCombining layer starts a
 * cooldown during which Update damps the box's velocity.
 */
using UnityEngine;
using System.Collections.Generic;

public class LiftableBox : MonoBehaviour
{
	[SerializeField] int plierSize = 25;
	[SerializeField] Vector3 customCenterOfMass = new Vector3(0f, -0.1f, 0f);

	[HideInInspector] public Rigidbody m_rigidbody;

	[SerializeField] Renderer m_rendererOutline;

	[SerializeField] bool isDestroyable = false;
	public bool IsDestroyable { get; protected set; }

	[SerializeField] BoxCapacity capacity;

	/// <summary>
	/// Outline colours per part type; SetRendererEnabled(false) restores them after the white
	/// highlight.
	/// </summary>
	static Color32 standardBoxColor = new Color32(161, 123, 87, 255);
	static Color32 redBoxColor = new Color32(165, 99, 104, 255);
	static Color32 blueBoxColor = new Color32(80, 110, 149, 255);
	static Color32 greenBoxColor = new Color32(123, 160, 87, 255);

	ManufacturingPart m_Part;

	bool isShotInTheAir = false;
	public bool IsGrabbed { get; set; }

	float initialMass;

	Collider m_collider;
	OutlineManager m_outline;
	Color32 currentCol;

	const string BOX_HIT_SOUND = "boxHit";
	const int MAX_HITS_SOUNDS_COUNT = 12;
	const float BOX_HIT_SOUND_COOLDOWN_TIME = 0.2f;
	/// <summary>
	/// Shared by all boxes: each hit sound adds one, and the box's own 0.2 s cooldown ending
	/// removes it, so at most 12 boxes are on cooldown at once.
	/// </summary>
	static int BOX_HITS_COUNT = 0;

	/// <summary>
	/// Created lazily by the first Start; this class only adds to it, so ReturnByGameObject skips
	/// entries whose objects were destroyed.
	/// </summary>
	static List<LiftableBox> m_allLiftableBoxes;

	public bool isOnShootCooldown { get; protected set; }

	bool enabledOutline;
	float deltaTimerBeforeEnableOutline;

	CranePlierCollider grabbedByCrane;

	bool isOnBoxHitSoundCD;
	float boxHitCD;

	public Rotator currentRotator { get; set; }

	void Start()
	{
		IsDestroyable = isDestroyable;

		if (null == m_allLiftableBoxes)
		{
			m_allLiftableBoxes = new List<LiftableBox>();
		}

		m_Part = GetComponent<ManufacturingPart>();

		m_collider = this.GetComponentInChildren<Collider>();

		m_rigidbody = base.GetComponent<Rigidbody>();

		m_rigidbody.centerOfMass = customCenterOfMass;
		m_rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		m_rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		// Kept so Release can give a rebuilt Rigidbody the same mass after a crane grab destroyed
		// the original.
		initialMass = m_rigidbody.mass;

		m_allLiftableBoxes.Add(this);

		if (m_Part != null)
		{
			// Non-MISC parts with a penalty get their outline initialised with the extra flag set
			// to true.
			if (m_Part.GetBoxType() != ManufacturingPart.BOX_TYPE.MISC 
				&& m_Part.IsWithPenalty)
			{
				m_outline = OutlineManager.Init(m_rendererOutline, true);
			}
			else
			{
				m_outline = OutlineManager.Init(m_rendererOutline);
			}

			// MISC and any unlisted type keep currentCol at its default of all-zero channels.
			switch (m_Part.GetBoxType())
			{
				case ManufacturingPart.BOX_TYPE.STANDARD:

					currentCol = standardBoxColor;

					break;

				case ManufacturingPart.BOX_TYPE.BLUE:

					currentCol = blueBoxColor;

					break;

				case ManufacturingPart.BOX_TYPE.RED:

					currentCol = redBoxColor;

					break;

				case ManufacturingPart.BOX_TYPE.GREEN:

					currentCol = greenBoxColor;

					break;
			}

			if (m_outline != null) { m_outline.SetOutlineColor(currentCol); }
		}
		else
		{
			m_outline = OutlineManager.Init(m_rendererOutline);
		}

		// Hidden at first; for boxes with a part, Update turns it on after 2 s.
		m_rendererOutline.enabled = false;
		if (m_outline != null) { m_outline.SetOutlineWidth(0); }
	}

	public void SetGrabbedByCrane(CranePlierCollider _cranePliers)
	{
		grabbedByCrane = _cranePliers;
	}

	public void Grab(bool _isCrane = false)
	{
		SetRendererEnabled(false);

		if (_isCrane)
		{
			if (m_rigidbody != null)
			{
				// A crane grab removes physics entirely, and Release must add it back.
				Destroy(m_rigidbody);
			}
		}
		else
		{
			m_collider.enabled = false;

			// When a part exists, it owns the kinematic state instead of this class.
			if (m_Part == null && m_rigidbody != null)
			{
				m_rigidbody.isKinematic = true;
			}
			else
			{
				m_Part.SetInitialRigidbodyKinematic(true);
			}
		}
	}

	public BoxCapacity GetCapacity()
	{
		return capacity;
	}

	public void ReleaseFromPliers()
	{
		if (grabbedByCrane != null)
		{
			grabbedByCrane.ReleaseTarget();
			grabbedByCrane = null;
		}
	}

	public void SetShotInTheAir()
	{
		SetColliderActive(true);
		isShotInTheAir = true;

		if (m_Part != null)
		{
			m_Part.SetInAir();
		}
	}

	public void Release(Vector3 _releaseVector)
	{
		if (m_rigidbody == null)
		{
			// Reapplies the settings from Start and hands the new body to the part so both share
			// it.
			m_rigidbody = gameObject.AddComponent<Rigidbody>();
			m_rigidbody.mass = initialMass;
			m_rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
			m_rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
			m_rigidbody.centerOfMass = customCenterOfMass;
			m_rigidbody.velocity = _releaseVector;

			if (m_Part != null)
			{
				m_Part.SetInitialVelocity(_releaseVector);
				m_Part.m_rigidbody = m_rigidbody;
			}
		}
		else
		{
			m_rigidbody.velocity = _releaseVector;
		}

		m_collider.enabled = true;

		if (m_Part == null && m_rigidbody != null)
		{
			m_rigidbody.isKinematic = false;
			m_rigidbody.velocity = _releaseVector;
		}
		else
		{
			m_Part.SetInitialRigidbodyKinematic(false);
		}
	}

	public void SetColliderActive(bool _state)
	{
		m_collider.enabled = _state;
	}

	public void SetRendererEnabled(bool _state)
	{
		if (_state)
		{
			// True highlights with a white outline of width 6, while false hides the outline and
			// restores the type colour.
			m_outline.SetOutlineWidth(6);
			m_outline.SetOutlineColor(Color.white);
		}
		else
		{
			m_outline.SetOutlineWidth(0);
			m_outline.SetOutlineColor(currentCol);
		}

		// For parts, the renderer stays under the timer in Update rather than following the
		// highlight.
		if (m_Part == null)
		{
			m_rendererOutline.enabled = _state;
		}
	}

	public ManufacturingPart ReturnManufacturingPart()
	{
		return m_Part;
	}

	public int ReturnPlierSize()
	{
		return plierSize;
	}

	public OutlineManager ReturnOutlineMgr()
	{
		return m_outline;
	}

	public static List<LiftableBox> ReturnLiftableBoxes()
	{
		return m_allLiftableBoxes;
	}

	public static LiftableBox ReturnByGameObject(GameObject _object)
	{
		if (null == m_allLiftableBoxes)
		{
			return null;
		}

		// Linear search, so the cost grows with the number of boxes ever registered.
		foreach (LiftableBox b in m_allLiftableBoxes)
		{
			if (b != null)
			{
				if (b.gameObject == _object)
				{
					return b;
				}
			}
		}

		return null;
	}

	void Update()
	{
		//check for opening level
		if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
		{
			return;
		}

		//sound of hit the box on cooldown
		if (isOnBoxHitSoundCD)
		{
			boxHitCD += Time.deltaTime;
			// Frees this box's slot in the shared sound counter once 0.2 s have passed.
			if (boxHitCD > BOX_HIT_SOUND_COOLDOWN_TIME)
			{
				BOX_HITS_COUNT--;
				isOnBoxHitSoundCD = false;
				boxHitCD = 0f;
			}
		}

		//enabling outline after delay
		if (!enabledOutline)
		{
			deltaTimerBeforeEnableOutline += Time.deltaTime;

			if (deltaTimerBeforeEnableOutline > 2f)
			{
				// Boxes without a part never set enabledOutline, so they never reach the hit-sound
				// branch in OnCollisionEnter.
				if (m_Part != null)
				{
					m_rendererOutline.enabled = true;
					enabledOutline = true;
				}
			}
		}

		//on shoot cooldown
		if (isOnShootCooldown == true)
		{
			if (m_rigidbody == null)
			{
				return;
			}

			// Each frame keeps only 10% of the velocity, so 30 becomes 3 and then 0.3, ending the
			// cooldown on the second frame.
			m_rigidbody.velocity = Vector3.Lerp(m_rigidbody.velocity, Vector3.zero, 0.9f);

			if (m_rigidbody.velocity.magnitude < 2.0f)
			{
				isOnShootCooldown = false;
			}
		}
	}

	private void OnCollisionEnter(Collision _other)
	{
		if (enabledOutline && m_rigidbody != null)
		{
			Vector3 velocity = m_rigidbody.velocity;

			// A squared speed of 8 means the box must be moving faster than about 2.83 units/s to
			// play a sound.
			// Completed parts, and boxes whose last hit sound is still on cooldown, play no hit
			// sound and take no slot.
			if (velocity.sqrMagnitude > 8f && BOX_HITS_COUNT < MAX_HITS_SOUNDS_COUNT && !isOnBoxHitSoundCD
				&& (m_Part == null || m_Part.isCompleted == false))
			{
				BOX_HITS_COUNT++;

				string eventName = SoundSystem.SFX_PATH + BOX_HIT_SOUND;

				// The sound is played at the world origin, not at the box.
				velocity = Vector3.zero;

				FMODUnity.RuntimeManager.PlayOneShot(eventName, velocity);
				isOnBoxHitSoundCD = true;
			}
		}

		// Only a box still flagged from SetShotInTheAir goes on to the landing check.
		if (!isShotInTheAir) { return; }

		// Landing on these layers ends the flight and starts the velocity damping in Update.
		if (_other.gameObject.layer == LayerMask.NameToLayer("Conveyour")
			|| _other.gameObject.layer == LayerMask.NameToLayer("ExcludeFromCombining"))
		{
			isOnShootCooldown = true;

			if (m_Part != null)
			{
				m_Part.isInAir = false;
			}
			isShotInTheAir = false;
		}
	}
}
