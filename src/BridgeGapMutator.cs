/*
 * Runs the bridge power-up and the tether behaviour it relies on. Use places the player's counter
 * on a tile that is empty or holds a power-up, provided each side neighbour is off the board or
 * holds a non-power-up counter, then tethers the new counter to those neighbours through ITether.
 * ITether, written against Counter, keeps a list of Tether structs per counter: CreateTether adds
 * a SpringJoint2D on the origin and mirrors the entry to the partner through TetherAdded,
 * DrawTethers draws the pairs, and ShouldFall weighs each tether to decide whether gravity may
 * drop the counter. Offline the tether is built directly, an online host sends client RPCs, and a
 * joining client does neither.
 */
using TMPro;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class BridgeGapMutator : PowerUpMutator, Mutator.IMutatorSlider
{
    [SerializeField] private Slider spawnPercentageSlider = null;

    private TextMeshProUGUI sliderText = null;
    private string sliderTextSuffix = "%";

    // Interface - START
    public Slider Slider { get => spawnPercentageSlider; set { } }
    /// <summary>
    /// Like Slider above, these setters discard any value, so the members are read-only through the
    /// interface.
    /// </summary>
    public TextMeshProUGUI SliderText { get => sliderText; set { } }
    public string SliderTextSuffix { get => sliderTextSuffix; set { } }
    // Interface - END

    public override void ResetMutator()
	{
        if (MatchmakingSystem.IsJoiningClient)
            return;

        gameManager.Cross.RemovePowerUp(powerUpType);
        gameManager.Circle.RemovePowerUp(powerUpType);

        ClearCounters();
    }

    public override bool IsPlacementValid(Tile pressedTile)
    {
        // Valid when the pressed tile is empty or holds a power-up, and each of the left and right
        // neighbours is either off the board or holds a counter that is not a power-up; a left
        // edge with an opponent's counter on the right passes, while an empty right tile fails.
        if ((!pressedTile.AssignedCounter || pressedTile.AssignedCounter.CounterType == Counter.CounterTypes.PowerUp)
            && (pressedTile.Left.tile == null || (pressedTile.Left.tile.AssignedCounter && pressedTile.Left.tile.AssignedCounter.CounterType != Counter.CounterTypes.PowerUp))
            && (pressedTile.Right.tile == null || (pressedTile.Right.tile.AssignedCounter && pressedTile.Right.tile.AssignedCounter.CounterType != Counter.CounterTypes.PowerUp)))
        {
            return true;
        }
        return false;
	}

	public override bool Use(int pressedTile, ref bool placePlayerIdentityCounter)
	{
        if (IsEnabled && IsPlacementValid(gameManager.Tiles[pressedTile]))
        {
            // The player's counter is placed first because the tether is attached to the counter
            // now on this tile; a missing side neighbour yields a null entry, which TetherCounter
            // skips.
            gameManager.PlacePlayerCounter(pressedTile);
            gameManager.Tiles[pressedTile].AssignedCounter.GetComponent<ITether>().TetherCounter(new Counter[] { gameManager.Tiles[pressedTile].Left.tile?.AssignedCounter, gameManager.Tiles[pressedTile].Right.tile?.AssignedCounter });

            PowerUpUsed(pressedTile);
            PowerUpUsedJoiningClientRpc(pressedTile);

            // Cleared on success because PlacePlayerCounter has already placed the counter, and on
            // failure so that nothing is placed.
            placePlayerIdentityCounter = false;
            return true;
        }
        else
        {
            placePlayerIdentityCounter = false;
            return false;
        }
	}

	public override void ToggleTiles()
	{
        // Only a player with CanBridge set can toggle tiles for this power-up.
        if (!gameManager.ThisPlayer.CanBridge)
            return;
        
        base.ToggleTiles();
	}

    public override void GenerateCounters()
    {
		if (!IsEnabled || MatchmakingSystem.IsJoiningClient)
			return;
		
        base.GenerateCounters();

        int randomPosition = Random.Range(0, gameManager.Tiles.Length);

        // Redraws a random index until it finds a tile with no counter.
        while (gameManager.Tiles[randomPosition].AssignedCounter)
        {
            randomPosition = Random.Range(0, gameManager.Tiles.Length);
        }

        Counter.Spawn(powerUpPrefab, randomPosition, Quaternion.identity);
    }

    public void SetSpawnPercentage()
    {
        // The cast truncates, so a slider value of 37.8 becomes a chance of 37, shown as 37%.
        spawnChance = (int)spawnPercentageSlider.value;
        sliderText.text = spawnChance + sliderTextSuffix;
    }

    #region OVERRIDES

    protected override void Awake()
    {
        base.Awake();

        spawnPercentageSlider.interactable = false;
        // Takes the first TextMeshProUGUI under the slider's parent; this must run before
        // SetSpawnPercentage, which writes to it.
        sliderText = spawnPercentageSlider.transform.parent.GetComponentInChildren<TextMeshProUGUI>();

        SetSpawnPercentage();
    }

	protected override void Start()
	{
		base.Start();
		gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
	}

    protected override void Update()
    {
        base.Update();
    }

    protected override bool LoadMutatorSettings()
    {
        bool isValidSave = base.LoadMutatorSettings();

        if (!isValidSave)
            return false;

        Setting.SettingData saveData = new Setting.SettingData();

        // Scans this mutator's saved settings for the first slider entry and applies it; a save
        // with no slider entry leaves the slider as it was and still returns the base result.
        for (int i = 0; i < MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings.Length; i++)
        {
            saveData = MatchSettings.MutatorSettings[(int)mutatorType].mutatorSettings[i];

            if (saveData.type != Setting.SettingTypes.Slider)
				continue;

            // Out-of-range values are clamped, so 150 against a maximum of 100 is written to the
            // slider as 100.
            if (saveData.value < spawnPercentageSlider.minValue)
                saveData.value = (int)spawnPercentageSlider.minValue;
            else if (saveData.value > spawnPercentageSlider.maxValue)
                saveData.value = (int)spawnPercentageSlider.maxValue;

            spawnPercentageSlider.value = saveData.value;
            isValidSave = true;
            break;
        }

        return isValidSave;
    }

    protected override bool Enable()
    {
        if (!base.Enable())
            return false;

        crossPowerUpIcon.gameObject.SetActive(true);
        circlePowerUpIcon.gameObject.SetActive(true);

        return true;
    }

    protected override bool Disable()
    {
        if (!base.Disable())
            return false;

        crossPowerUpIcon.gameObject.SetActive(false);
        circlePowerUpIcon.gameObject.SetActive(false);

        RemovePowerUpFromPlayers(powerUpType);
        ClearCounters();

        return true;
    }

    protected override void ToggleActiveState()
    {
        base.ToggleActiveState();
    }

    #endregion

    /// <summary>
    /// Tether state and behaviour for a counter. The default methods cast this to Counter and read
    /// Tethers and HeldInPlaceByTethers on partner counters, so methods such as CreateTether do
    /// nothing when the implementer is not a Counter.
    /// </summary>
    public interface ITether
    {
        /// <summary>
        /// One link between two counters, held by value in each counter's Tethers list, so edits
        /// must be copied out, changed and written back.
        /// </summary>
        public struct Tether
        {
            public Counter originCounter;
            public Counter connectedCounter;
            public SpringJoint2D springJoint;
            /// <summary>
            /// Rest length of the spring, taken from the distance between the counters when the
            /// tether is made.
            /// </summary>
            public float targetTetherLength;
            /// <summary>
            /// Points from the origin counter towards the connected counter; the origin counter's checks
            /// use it as it is and the connected counter's checks flip it.
            /// </summary>
            public Vector2 DirectionToConnected { get => (connectedCounter.transform.position - originCounter.transform.position).normalized; private set { } }
            /// <summary>
            /// Distance between the two counters' positions, read afresh on each access.
            /// </summary>
            public float DistanceToOrigin { get => Vector2.Distance(originCounter.transform.position, connectedCounter.transform.position); private set { } }
            /// <summary>
            /// Set by ShouldFall when this tether holds its counter up; cleared when the tether is
            /// slack or the counter is let fall.
            /// </summary>
            public bool anchored;
            
            public Tether(Counter originCounter, Counter connectedCounter, SpringJoint2D springJoint, float targetTetherLength, bool anchored) 
            {
                this.originCounter = originCounter;
                this.connectedCounter = connectedCounter;
                this.springJoint = springJoint;
                this.targetTetherLength = targetTetherLength;
                this.anchored = anchored;
            }
        }

        #region PROPERTIES

        public bool IsTethered { get; set; }
        /// <summary>
        /// Written by ShouldFall and read by partner counters' ShouldFall to see whether this
        /// counter is held up by its tethers.
        /// </summary>
        public bool HeldInPlaceByTethers { get; set; }
        public List<Tether> Tethers { get; set; }
        /// <summary>
        /// Created on first use on the origin counter, with two positions for each tether it draws.
        /// </summary>
        public LineRenderer LineRenderer { get; set; }
        public Material TetherMaterial { get; set; }

        #endregion

        #region CLIENT RPCS

        /// <summary>
        /// Called by the host with tile indices, and each client finds the counters through those
        /// tiles.
        /// </summary>
        [ClientRpc]
        public void CreateTetherClientRpc(int connectedCountersTileIndex);

        [ClientRpc]
        public void AddLineRendererComponentClientRpc(int originCountersTileIndex, int connectedCountersTileIndex);
        #endregion

        #region TETHER METHODS

        /// <summary>
        /// Offline the tether and its line are built at once; an online host sends both steps as
        /// client RPCs; a joining client or any other online peer does nothing, as does a null
        /// counter.
        /// </summary>
        public void TetherCounter(Counter counterToConnect)
        {
			if (MatchmakingSystem.IsJoiningClient || counterToConnect == null)
				return;

			Counter thisCounter = this as Counter;

            if (!MatchmakingSystem.IsOnline)
            {
				CreateTether(counterToConnect);
				AddLineRendererComponent(thisCounter, counterToConnect);
            }
            else if (MatchmakingSystem.IsHostClient)
            {
                CreateTetherClientRpc(counterToConnect.ParentTile.Index);
                AddLineRendererComponentClientRpc(thisCounter.ParentTile.Index, counterToConnect.ParentTile.Index);
            }
        }

        /// <summary>
        /// Creates a tether between this counter and each of <paramref name="countersToTether"/>.
        /// </summary>
        /// <param name="countersToTether">List of the counters to connect</param>
        public void TetherCounter(Counter[] countersToTether)
        {
			if (MatchmakingSystem.IsJoiningClient)
				return;

			// Each element goes through the single-counter overload, which skips nulls such as a
			// missing side neighbour.
			for (int i = 0; i < countersToTether.Length; i++)
            {
                TetherCounter(countersToTether[i]);
			}
        }

        public void CreateTether(Counter connectedCounter)
        {
            Counter thisCounter = this as Counter;

            if (!thisCounter || !connectedCounter)
                return;

			Tether tether = new Tether(thisCounter, connectedCounter, null, 0f, false);
            // The rest length is the gap at creation time, so the spring holds the counters at
            // their current spacing.
            tether.targetTetherLength = tether.DistanceToOrigin;

            if (Tethers.Contains(tether))
                return;

            tether.springJoint = thisCounter.gameObject.AddComponent<SpringJoint2D>();
			tether.springJoint.connectedBody = connectedCounter.GetComponent<Rigidbody2D>();
			// Automatic distance is turned off so the stored target length is used; a damping
			// ratio of 1 is critical damping, so the 0.9 Hz spring settles without bouncing.
			tether.springJoint.autoConfigureDistance = false;
			tether.springJoint.distance = tether.targetTetherLength;
			tether.springJoint.dampingRatio = 1f;
			tether.springJoint.frequency = 0.9f;
			// Break force grows with mass and length: a mass of 1 and a length of 1.5 give (1 +
			// 1.5) * 10 = 25. With CallbackOnly the joint stays in place and only the break
			// callback is raised.
			tether.springJoint.breakForce = (thisCounter.GetComponent<Rigidbody2D>().mass + tether.targetTetherLength) * 10;
			tether.springJoint.breakAction = JointBreakAction2D.CallbackOnly;

			Tethers.Add(tether);

            // The entry is then mirrored to the partner counter so both ends know about the link.
            IsTethered = true;

            ((ITether)connectedCounter).TetherAdded(tether);
		}

		public void TetherAdded(Tether tetherData)
		{
            if (Tethers.Contains(tetherData))
                return;

			// A partner that already owns a line renderer stores its copy with itself as origin,
			// swapping the two ends.
			if (LineRenderer && this as Counter == tetherData.connectedCounter)
			{
				tetherData.connectedCounter = tetherData.originCounter;
				tetherData.originCounter = this as Counter;
			}

			Tethers.Add(tetherData);

			IsTethered = true;
		}

		public void AddLineRendererComponent(Counter originCounter, Counter connectedCounter)
        {
            if (!originCounter || !connectedCounter)
                return;

            // The renderer is created once, on the origin counter, as a thin looped line in the
            // tether material; later tethers only add positions to it.
            if (!LineRenderer)
            {
                LineRenderer = originCounter.gameObject.AddComponent<LineRenderer>();
                LineRenderer.positionCount = 0;
                LineRenderer.material = TetherMaterial;
                Color lineColour = new Color(0.6792f, 0.4182f, 0.1954f);
                LineRenderer.startColor = lineColour;
                LineRenderer.endColor = lineColour;
                LineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                LineRenderer.receiveShadows = false;
                LineRenderer.startWidth = 0.04f;
                LineRenderer.endWidth = 0.04f;
                LineRenderer.numCornerVertices = 4;
                LineRenderer.numCapVertices = 4;
                LineRenderer.loop = true;
            }

            // Two positions per tether, one for each end, which DrawTethers fills; the partner's
            // renderer, when it has one, grows by two as well.
            LineRenderer.positionCount += 2;

            if (connectedCounter && connectedCounter.IsTethered && connectedCounter.LineRenderer)
            {
                connectedCounter.LineRenderer.positionCount += 2;
            }
        }

        public void UntetherCounter(Counter connectedCounter)
        {
            if (!IsTethered || !connectedCounter || this as Counter == connectedCounter)
				return;
			
            // Removes only the first tether that involves the given counter, destroying its joint
            // and freeing two line positions; Destroy takes effect at the end of the frame.
            for (int i = 0; i < Tethers.Count; i++)
            {
                if (Tethers[i].originCounter == connectedCounter || Tethers[i].connectedCounter == connectedCounter)
                {
                    if (Tethers[i].springJoint)
                    {
                        Destroy(Tethers[i].springJoint);

                    }

                    if (LineRenderer)
                    {
                        LineRenderer.positionCount -= 2;
                    }

                    Tethers.Remove(Tethers[i]);
                    break;
                }
            }

            // Redrawn after removal so the remaining positions match the shorter list; the flag is
            // cleared once the list is empty.
            DrawTethers();

            if (Tethers.Count == 0)
            {
                IsTethered = false;
            }
        }

        public void UntetherAllCounters()
        {
            if (!IsTethered)
				return;

			int startingCount = Tethers.Count;

			// Each pass makes the partner drop its copy and then removes this counter's own; once
			// the list has shrunk, i is stepped back so the entry that slid into slot i is not
			// skipped.
			for (int i = 0; i < Tethers.Count; i++)
            {
                if (this as Counter == Tethers[i].originCounter)
                {
                    ((ITether)Tethers[i].connectedCounter).UntetherCounter(this as Counter);
                    UntetherCounter(Tethers[i].connectedCounter);
                }
                else if (this as Counter == Tethers[i].connectedCounter)
                {
                    ((ITether)Tethers[i].originCounter).UntetherCounter(this as Counter);
					UntetherCounter(Tethers[i].originCounter);
				}

                if (startingCount > Tethers.Count)
                    i--;
            }

            DrawTethers();

            IsTethered = false;
        }

        public void EnableMovementForAllTetheredCounters()
        {
			if (!IsTethered || Tethers.Count == 0 || MatchmakingSystem.IsJoiningClient)
				return;

			// Both ends of every tether are set moving, this counter included.
			for (int i = 0; i < Tethers.Count; i++)
            {
				Tethers[i].originCounter.EnableMovement();
                Tethers[i].connectedCounter.EnableMovement();
            }
        }

        public void ToggleCollisionsWithConnections(bool collisionsOn)
        {
            // The loop works on struct copies, but springJoint is a reference, so the real joints
            // change; enableCollision decides whether the two linked bodies collide with each
            // other.
            foreach (Tether tether in Tethers)
            {
                tether.springJoint.enableCollision = collisionsOn;
            }
        }

        /// <summary>
        /// Returns whether this counter may fall and sets HeldInPlaceByTethers for partners to
        /// read. An untethered, moving, gravity-free or parentless counter, or one with no tile
        /// below, returns false with the flag cleared.
        /// </summary>
        public bool ShouldFall()
        {
            Counter thisCounter = this as Counter;

            if (MatchmakingSystem.IsJoiningClient || !IsTethered || Tethers.Count == 0 || !thisCounter
                || thisCounter.IsMoving || !thisCounter.UseGravity() || !thisCounter.ParentTile)
            {
                HeldInPlaceByTethers = false;
                return false;
            }

            Tile downTile = thisCounter.ParentTile.Down.tile;

            if (!downTile)
            {
                HeldInPlaceByTethers = false;
                return false;
			}

            bool consideringFalling = true;
            int anchoredTethers = 0;

            HeldInPlaceByTethers = false;

            for (int i = 0; i < Tethers.Count; i++)
            {
                // ORIGIN COUNTER
				// ---------------------------------------------------------------------------

                // If this counter is the connected counter of the tether, the direction is flipped so that it always
                // points from this counter towards the other counter of the tether.

                Vector2 tetherDirection = Vector2.zero;
                Counter connectedCounter = null;

                if (thisCounter == Tethers[i].connectedCounter)
                {
                    tetherDirection = -Tethers[i].DirectionToConnected;
                    connectedCounter = Tethers[i].originCounter;
                }
                else
                {
					tetherDirection = Tethers[i].DirectionToConnected;
					connectedCounter = Tethers[i].connectedCounter;
                }

				#region ORIGIN E.G. BELOW THIS
				// DOWN
				// ---------------------------------------------------------------------------
				float dotProductUp = RoundedDotProduct(tetherDirection, Vector2.up, 1);

				// Determine if this tether connects from this counter to a counter below it.
				bool downSideSelected = false;

                // The rounded dot with up is 1 for a partner straight above, 0.7 for one
                // diagonally above and -1 for one straight below; only negative values mark the
                // partner as lower.
                if (dotProductUp < 0)
                    downSideSelected = true;

                // ---------------------------------------------------------------------------

                // LEFT/RIGHT
                // ---------------------------------------------------------------------------
				float leftRightComponent = Vector2.Dot(tetherDirection, Vector2.right);

				// Determine if this is a tether that connects from this counter to a counter to the left or right of this counter.
				bool leftSideSelected = false;
				bool rightSideSelected = false;

				// A zero horizontal component, as on a straight vertical tether, selects neither
				// side.
				if (leftRightComponent < 0)
				{
					leftSideSelected = true;
				}
				else if (leftRightComponent > 0)
				{
					rightSideSelected = true;
				}
				// ---------------------------------------------------------------------------

                #endregion

                #region CONDITIONS FOR SURPASSING TETHER LENGTH


                bool tetherFallingConditions = dotProductUp == 1 && !TetherSurpassedTargetLength(Tethers[i]) && (connectedCounter.HeldInPlaceByTethers || !connectedCounter.ShouldFall(true));
                // Three cases: the partner is straight above, this tether is within its limit and
                // the partner is held or won't fall; the partner is straight below, the tether is
                // within its limit and the partner is held or has no gravity; or the partner is
                // diagonally below and the tile on the opposite side of the last parent tile is
                // off the board or occupied.
                bool tetherTakingLeadConditions = dotProductUp == -1 && !TetherSurpassedTargetLength(Tethers[i]) && (connectedCounter.HeldInPlaceByTethers || !connectedCounter.UseGravity());
                bool tetherDiagonalTiltConditions = downSideSelected && ((leftSideSelected && (thisCounter.MostRecentParentTile.Right.tile == null || thisCounter.MostRecentParentTile.Right.tile.AssignedCounter))
                    || (rightSideSelected && (thisCounter.MostRecentParentTile.Left.tile == null || thisCounter.MostRecentParentTile.Left.tile.AssignedCounter)));

                #endregion

                // Tether is a struct, so the entry is copied, edited and written back below;
                // assigning a field through the list indexer would not compile.
                Tether tempTether = Tethers[i];

                if (tetherFallingConditions || tetherTakingLeadConditions || tetherDiagonalTiltConditions)
                {
                    if (dotProductUp == 1)
                    {
                        // If we're 1 unit below and in the same column as the connected counter, then this counter is meant to fall.
                        HeldInPlaceByTethers = false;
                    }
                    else
                    {
                        // If we're just 1 unit below and NOT in the same column as the connected counter, then this counter is meant to
                        // stay put.
                        HeldInPlaceByTethers = true;
                    }

                    consideringFalling = false;
                }
                else // Otherwise, assume this tether IS held taught.
                {
                    consideringFalling = true;

                    // Release anchor status, if applicable.
                    tempTether.anchored = false;
                }

				// If this counter isn't already considered fine to fall:
				if (!consideringFalling || (downSideSelected && AnyTetherSurpassedTargetLength()))
                {
                    // The tether counts as anchored when it holds this counter up, or when it
                    // leads downward while any of this counter's tethers is overstretched.
                    tempTether.anchored = true;
                    anchoredTethers++;
                }

                // Write back in to Tethers.
                Tethers[i] = tempTether;

                if (anchoredTethers >= 2)
                {
                    // If two counters are anchored down already, the tethers won't permit this counter to fall.
                    HeldInPlaceByTethers = true;
                    consideringFalling = false;
                }
            }

            #region DOUBLE TETHER SCENARIOS

            // This counter does not ShouldFall, as deemed earlier. However, there is a lone tether on the counter below it, which also
            // does not ShouldFall. Meaning, this counter may also not be allowed to fall.

            Counter counterBelow = thisCounter.ParentTile?.Down.tile?.AssignedCounter;
            bool doubleTethered = false;
            IEnumerable<Tether> doubleTethers = null;

            if (counterBelow && counterBelow.IsTethered)
            {
                // Checks whether the counter below keeps a tether to this one, from either end.
                doubleTethers = counterBelow.Tethers.Where(tether => tether.originCounter == thisCounter || tether.connectedCounter == thisCounter);

                if (doubleTethers.Count() != 0)
                {
                    doubleTethered = true;
				}
            }

            // No fall when the tethers hold this counter, or when a stationary counter lies below
            // that this one should not squash and either no mutual tether exists or the counter
            // below will not fall itself.
            if (HeldInPlaceByTethers || (counterBelow && !counterBelow.IsMoving && !thisCounter.ShouldSquahCounterBelow() && (!doubleTethered || !counterBelow.ShouldFall(true))))
            {
                return false;
            }

            #endregion
            
            // A counter that is let fall drops its held flag and clears the anchor marks its
            // partners keep for it.
            if (consideringFalling)
            {
                HeldInPlaceByTethers = false;
                UnAnchorAllTethers();
            }

            return consideringFalling;
        }

        public bool TetherSurpassedTargetLength(Tether tether)
        {
            if (MatchmakingSystem.IsJoiningClient || !tether.originCounter || !tether.connectedCounter)
                return false;

            Vector2 towardsOtherCounter = tether.DirectionToConnected;

            if (this as Counter == tether.connectedCounter)
            {
                towardsOtherCounter = -tether.DirectionToConnected;
            }

			float dotProductDown = RoundedDotProduct(towardsOtherCounter, Vector2.down, 1);

            // Maps the rounded downward component to a 0 to 1 weight: straight down (1) gives
            // 1.22, clamped to 1; sideways (0) gives 0.72; straight up (-1) gives 0.22.
            dotProductDown = (dotProductDown + 1 + 0.44f) * 0.5f;
            dotProductDown = Mathf.Clamp01(dotProductDown);

            // The limit lies between the target length and Tile.DiagonalDistance, whichever is
            // smaller, so a downward tether may stretch to the larger of the two while an upward
            // one stays near the smaller.
            float minimumSurpassLength = tether.targetTetherLength > Tile.DiagonalDistance ? Tile.DiagonalDistance : tether.targetTetherLength;
			float maximumSurpassLength = tether.targetTetherLength < Tile.DiagonalDistance ? Tile.DiagonalDistance : tether.targetTetherLength;

            float lerpedSurpassLength = Mathf.Lerp(minimumSurpassLength, maximumSurpassLength, dotProductDown);

            // Approximately also catches a distance a float step short of the limit.
            if (tether.DistanceToOrigin >= lerpedSurpassLength || Mathf.Approximately(tether.DistanceToOrigin, lerpedSurpassLength))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True if any single tether has stretched past its limit.
        /// </summary>
        public bool AnyTetherSurpassedTargetLength()
        {
            if (MatchmakingSystem.IsJoiningClient || !IsTethered || Tethers.Count == 0)
                return false;

            foreach (Tether tether in Tethers)
            {
                if (TetherSurpassedTargetLength(tether))
                {
                    return true;
                }
            }

            return false;
        }

        public void DrawTethers()
        {
            if (!IsTethered || !LineRenderer || Tethers.Count == 0)
            {
                if (LineRenderer)
                {
                    LineRenderer.positionCount = 0;
                }
                return;
            }

            // linePosition advances twice per tether, once in SetPosition and once in the loop
            // step, so tether 0 writes positions 0 and 1 and tether 1 writes 2 and 3;
            // positionCount must cover all of them.
            for (int i = 0, linePosition = 0; i < Tethers.Count; i++, linePosition++)
			{
				// Both ends are moved one unit along negative z by Vector3.back.
				LineRenderer.SetPosition(linePosition++, Tethers[i].connectedCounter.transform.position + Vector3.back);
				LineRenderer.SetPosition(linePosition, Tethers[i].originCounter.transform.position + Vector3.back);
			}
        }

		/// <summary>
		/// For each anchored entry, finds the partner's copy of the same link, matched by which end
		/// this counter is, and clears its anchored flag; this counter's own entries keep their
		/// flags.
		/// </summary>
		private void UnAnchorAllTethers() 
        {
			if (MatchmakingSystem.IsJoiningClient || !IsTethered)
				return;

			Counter thisCounter = this as Counter;

			for (int i = 0; i < Tethers.Count; i++)
            {
				if (!Tethers[i].anchored)
					continue;

				if (Tethers[i].originCounter != thisCounter)
				{
                    for (int j = 0; j < Tethers[i].originCounter.Tethers.Count; j++)
                    {
                        if (Tethers[i].originCounter.Tethers[j].connectedCounter == thisCounter)
                        {
                            // Copied out, changed and written back, since the list holds structs.
                            Tether connectedTether = Tethers[i].originCounter.Tethers[j];
                            connectedTether.anchored = false;
                            Tethers[i].originCounter.Tethers[j] = connectedTether;
                        }
                    }
                }
                else if (Tethers[i].connectedCounter != thisCounter)
                {
					for (int j = 0; j < Tethers[i].connectedCounter.Tethers.Count; j++)
					{
						if (Tethers[i].connectedCounter.Tethers[j].originCounter == thisCounter)
						{
							Tether connectedTether = Tethers[i].connectedCounter.Tethers[j];
							connectedTether.anchored = false;
                            Tethers[i].connectedCounter.Tethers[j] = connectedTether;
						}
					}
				}
            }
        }

        /// <summary>
        /// Rounds away from zero, so 0.9986 with one figure gives 1.0 and nearly vertical tethers
        /// pass the == 1 and == -1 checks in ShouldFall.
        /// </summary>
        private float RoundedDotProduct(Vector2 directionOne, Vector2 directionTwo, int decimalFigures)
            => (float)System.Math.Round(Vector2.Dot(directionOne, directionTwo), decimalFigures,  System.MidpointRounding.AwayFromZero);

		#endregion
	}
}
