/*
 * Draws one frame of a MatchSimulation and builds the material palette that frame uses. Render
 * blends athletes and ball between the previous and current simulation step by alpha, pins a held
 * ball to its carrier's hand, and eases handoffs over 0.1 seconds. It then updates the score
 * visuals, the ball trail and the bursts, and moves the camera after the ball. HandleEvent
 * launches pooled particle bursts for match events. CreateMaterials fills the material fields
 * through Lit and Unlit, and both helpers register every material they create in ownedMaterials.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
	public sealed partial class ArenaView : MonoBehaviour
	{
		/// <summary>
		/// alpha is the fraction of the way from the previous simulation step to the current one,
		/// and dt is frame time. Nothing is drawn when simulation or GameCamera is null. showTime
		/// grows only by non-negative dt and drives the spin animations below.
		/// </summary>
		public void Render(MatchSimulation simulation, float dt, float alpha = 1f)
		{
			if (simulation == null || GameCamera == null) return;
			showTime += Mathf.Max(0f, dt);
			// The crowd animates only during Playing or GoalPause; passing 0 otherwise freezes it.
			UpdateMeshyCrowd(simulation.Phase == MatchPhase.Playing || simulation.Phase == MatchPhase.GoalPause ? dt : 0f);
			alpha = Mathf.Clamp01(alpha);
			var players = simulation.Players;
			ParticipationCount = 0;
			// The loop is bounded by the shorter of the two arrays. Non-participating athletes are
			// hidden and are not counted in ParticipationCount.
			for (int i = 0; i < athletes.Length && i < players.Length; i++)
			{
				bool participates = simulation.IsPlayerParticipating(i);
				athletes[i].SetVisible(participates);
				if (!participates) continue;
				ParticipationCount++;
				var renderedPosition = players[i].Position;
				var renderedFacing = players[i].Facing;
				if (hasPreviousStep)
				{
					var movedDistance = renderedPosition - previousPlayerPositions[i];
					// Interpolation happens only when the move is under 2 units, because the
					// squared distance must be below 4. A move of (1.5, 1.5) gives 4.5, so the
					// athlete snaps instead of sliding across the field.
					if (movedDistance.sqrMagnitude < 4f)
					{
						renderedPosition = Vector2.Lerp(previousPlayerPositions[i], renderedPosition, alpha);
						renderedFacing = Vector2.Lerp(previousPlayerFacing[i], renderedFacing, alpha);
					}
				}
				// RenderMedic may rewrite the position and facing through ref, and the athlete is
				// drawn where it leaves them. Animation time advances only in Playing.
				RenderMedic(players[i], ref renderedPosition, ref renderedFacing, out var evacuationProgress, out var medicIsAttached, out var bodyIsCarried);
				athletes[i].Update(players[i], renderedPosition, renderedFacing, showTime, simulation.Phase == MatchPhase.Playing ? dt : 0f);
				athletes[i].SetEvacuation(evacuationProgress, medicIsAttached, bodyIsCarried);
				var meshyAthlete = athletes[i].Meshy;
				if (meshyAthlete != null)
				{
					// The model is fitted to the bed only while the medic is attached and the body
					// is carried; otherwise the fit is reset so it does not linger.
					if (medicIsAttached && bodyIsCarried)
						meshyAthlete.FitToMedicBed(medicBeds[i]);
					else
						meshyAthlete.ResetMedicFit();
				}
			}

			var ballState = simulation.Ball;
			var ballPosition = ballState.Position;
			var height = ballState.Height;
			// The ball is interpolated only while its owner is unchanged, so a catch or throw
			// never blends between unrelated positions.
			if (hasPreviousStep && ballState.Owner == previousBallOwner)
			{
				var movedDistance = ballPosition - previousBallPosition;
				if (movedDistance.sqrMagnitude < 4f)
				{
					ballPosition = Vector2.Lerp(previousBallPosition, ballPosition, alpha);
					height = Mathf.Lerp(previousBallHeight, height, alpha);
				}
			}
			// The material is swapped only when the charge state flips, not on every frame.
			if (chargeVisual != ballState.Charge > 0)
			{
				chargeVisual = ballState.Charge > 0;
				ballCore.GetComponent<Renderer>().sharedMaterial = chargeVisual ? chargedBallSteel : ballSteel;
			}
			// The ball is drawn 0.22 above its simulated height, and never lower than 0.23.
			var ballTarget = At(ballPosition, Mathf.Max(0.23f, height + 0.22f));
			// A held ball moves toward the throw hand during Throw and toward the dive-catch point
			// otherwise. For Dive the blend ramps in over the first 0.04 seconds and out as
			// Recovery drops below 0.08. With ActionTime 0.02 and Recovery 0.5 it is min(0.5, 1) =
			// 0.5. ballPosition and height are then rewritten, so the camera follows the hand.
			if (ballState.Owner >= 0)
			{
				var carrier = players[ballState.Owner];
				var handPosition = carrier.Action == PlayerAction.Throw ? athletes[ballState.Owner].ThrowHandPosition :
					athletes[ballState.Owner].DiveCatchPosition;
				var handTransition = carrier.Action == PlayerAction.Dive
					? Mathf.Min(Mathf.Clamp01(carrier.ActionTime / 0.04f), Mathf.Clamp01(carrier.Recovery / 0.08f))
					: 1f;
				ballTarget = Vector3.Lerp(ballTarget, handPosition, handTransition);
				ballPosition = new Vector2(ballTarget.x, ballTarget.z);
				height = ballTarget.y - 0.22f;
			}
			// Packs owner and hand slot as owner*3 plus 1 for Throw, 2 for Jump and 0 otherwise,
			// with -1 for a loose ball. For example, owner 4 jumping gives 14.
			var attachment = ballState.Owner < 0 ? -1 : ballState.Owner * 3 + (players[ballState.Owner].Action == PlayerAction.Throw ? 1 :
				players[ballState.Owner].Action == PlayerAction.Jump ? 2 : 0);
			bool attachmentChanged = attachment != lastBallAttachment;
			// A new attachment or a target jump of over 2 units restarts the transfer. Smoothing
			// starts only on an attachment change when the previous value is not -2, outside
			// showcase, while time advances in Playing, and only if the ball is within 2 units of
			// the new target. Otherwise the offset is cleared and the ball snaps.
			if (attachmentChanged || (ballTarget - lastBallTarget).sqrMagnitude > 4f)
			{
				bool startTransfer = attachmentChanged && lastBallAttachment != -2 && !showcase && dt > 0f && simulation.Phase == MatchPhase.Playing &&
					(ball.position - ballTarget).sqrMagnitude < 4f;
				ballTransferOffset = startTransfer ? ball.position - ballTarget : Vector3.zero;
				ballTransferRemaining = startTransfer ? 0.1f : 0f;
			}
			else if (dt > 0f)
				ballTransferRemaining = Mathf.Max(0f, ballTransferRemaining - dt);
			lastBallTarget = ballTarget;
			lastBallAttachment = attachment;
			// The leftover offset shrinks by SmoothStep of remaining/0.1. At 0.05 remaining that
			// is 0.5, so half the offset is applied. With dt <= 0 the ball stays where it was.
			if (ballTransferRemaining > 0f) ballTarget = dt <= 0f ? ball.position : ballTarget + ballTransferOffset *
				Mathf.SmoothStep(0f, 1f, ballTransferRemaining / 0.1f);
			ball.position = ballTarget;
			// Spin comes from showTime, so a paused frame keeps the same orientation.
			ballCore.localRotation = Quaternion.Euler(showTime * 105f, showTime * 155f, showTime * 70f);
			ballShadow.position = At(new Vector2(ballTarget.x, ballTarget.z), 0.019f);
			// The shadow shrinks from 0.29 at rest height to 0.15 at 2.4 above it. At 1.2 above it
			// is 0.22.
			ballShadow.localScale = new Vector3(1f, 0.03f, 1f) * Mathf.Lerp(0.29f, 0.15f, Mathf.Clamp01((ballTarget.y - 0.22f) / 2.4f));
			// The ring shows only outside showcase and only when ActivePlayer is a valid index
			// into players.
			selectRing.gameObject.SetActive(!showcase && simulation.ActivePlayer >= 0 && simulation.ActivePlayer < players.Length);
			if (selectRing.gameObject.activeSelf)
			{
				selectRing.position = At(athletes[simulation.ActivePlayer].Position, 0.035f);
				selectRing.localRotation = Quaternion.Euler(0f, showTime * 52f, 0f);
			}
			for (int team = 0; team < 2; team++)
			{
				// A positive multiplier m scales the marker to 1 + 0.08m, so 3 gives 1.24. Zero or
				// below shows 0.84.
				multipliers[team].localScale = Vector3.one * (simulation.Multipliers[team] > 0 ? 1f + simulation.Multipliers[team] * 0.08f : 0.84f);
				for (int star = 0; star < 5; star++)
				{
					// Stars are flattened as team*5 + star, and renderers are rematerialed only
					// when the stored value changes.
					var starIndex = team * 5 + star;
					var starStored = simulation.Stars[team, star];
					if (starVisualState[starIndex] != starStored)
					{
						starVisualState[starIndex] = starStored;
						foreach (var starRenderer in starRenderers[starIndex]) starRenderer.sharedMaterial = starStored ? gold : copper;
					}
				}
			}
			// Chargers alternate spin direction by index parity.
			for (int i = 0; i < chargers.Length; i++) chargers[i].localRotation = Quaternion.Euler(0f, showTime * 70f * (i % 2 == 0 ? 1 : -1), 0f);
			for (int i = 0; i < warps.Length; i++) warps[i].localRotation = Quaternion.Euler(0f, -showTime * 35f, 0f);
			for (int i = 0; i < domes.Length; i++) domes[i].localRotation = Quaternion.Euler(0f, showTime * 18f, 0f);
			RenderPickups(simulation);

			// The trail is kept only for a loose ball faster than sqrt(5), about 2.24, in Playing
			// with time advancing. Otherwise it collapses onto the ball every frame.
			bool shouldKeepDirectionalTrail = !showcase && simulation.Phase == MatchPhase.Playing && ballState.Owner < 0 && ballState.Velocity.sqrMagnitude > 5f && dt > 0f;
			if (!shouldKeepDirectionalTrail) ResetBallTrail(ball.position);
			else
			{
				// The trail restarts if it was hidden or the head jumped more than 1.2 units,
				// which prevents a streak across a teleport.
				if (!ballTrailVisible || (ball.position - lastBallTrailHead).sqrMagnitude > 1.44f) ResetBallTrail(ball.position);
				trailClock += dt;
				// Every 0.025 seconds of accumulated time shifts the points back one slot, and the
				// previous head enters slot 1. A long frame may shift several times.
				while (trailClock >= 0.025f)
				{
					ballTrailPoints[3] = ballTrailPoints[2];
					ballTrailPoints[2] = ballTrailPoints[1];
					ballTrailPoints[1] = lastBallTrailHead;
					trailClock -= 0.025f;
				}
				ballTrailPoints[0] = ball.position;
				// Each tail point is clamped to within 0.7 of the head, so the trail length stays
				// bounded.
				for (int i = 1; i < ballTrailPoints.Length; i++) ballTrailPoints[i] = ball.position + Vector3.ClampMagnitude(ballTrailPoints[i] - ball.position, 0.7f);
				ballTrail.SetPositions(ballTrailPoints);
				ballTrail.enabled = true;
				ballTrailVisible = true;
				lastBallTrailHead = ball.position;
			}
			for (int i = 0; i < bursts.Length; i++) bursts[i].Update(dt);

			// The pan limit is the half-width minus half the visible width (orthographicSize times
			// aspect), plus 0.25, and at least 1. It keeps the view near the arena. Depth is
			// clamped to ±21.2.
			float cameraPanLimit = Mathf.Max(1f, ArenaRules.HalfWidth - GameCamera.orthographicSize * GameCamera.aspect + 0.25f);
			var cameraGoal = showcase ? Vector3.zero : new Vector3(Mathf.Clamp(ballPosition.x, -cameraPanLimit, cameraPanLimit), 0f,
				Mathf.Clamp(ballPosition.y, -21.2f, 21.2f));
			// Frame-rate-independent smoothing moves 1 - exp(-8dt) of the way each frame, about
			// 0.125 at 60 fps. dt <= 0 snaps to the goal.
			cameraTarget = Vector3.Lerp(cameraTarget, cameraGoal, dt <= 0f ? 1f : 1f - Mathf.Exp(-8f * dt));
			float cameraScale = 1.3f;
			gameCameraTransform.position = cameraTarget + (showcase ? new Vector3(0f, 31.25f * cameraScale, -17.5f * cameraScale) :
				new Vector3(0f, 15f * cameraScale, -15f * cameraScale));
			gameCameraTransform.LookAt(cameraTarget);
			ballLocator.gameObject.SetActive(!showcase);
			// The locator sits 0.17 toward the camera. In orthographic mode every view ray is
			// parallel, so the camera's forward vector is used.
			var cameraToBall = GameCamera.orthographic ? GameCamera.transform.forward : (ball.position - GameCamera.transform.position).normalized;
			ballLocator.position = ball.position - cameraToBall * 0.17f;
			ballLocator.rotation = Quaternion.LookRotation(cameraToBall, GameCamera.transform.up);
			ballLocatorLight.sharedMaterial = chargeVisual ? ballLocatorCharged : ballLocatorNormal;
		}

		/// <summary>
		/// Ignored until the burst pool exists. A Goal requests 16 bursts with 3.1 as the last
		/// launch argument; other events request 7 with 1.8. Each request takes the first inactive
		/// burst, and requests are dropped once the pool is exhausted.
		/// </summary>
		public void HandleEvent(MatchEvent evt)
		{
			if (bursts == null) return;
			if (evt.Kind == MatchEventKind.Goal) CheerMeshyCrowd();
			var burstMaterial = evt.Kind == MatchEventKind.Goal || evt.Kind == MatchEventKind.Coin ? gold : evt.Kind == MatchEventKind.Heal ? pickupGreen :
				evt.Kind == MatchEventKind.Injury || evt.Kind == MatchEventKind.Tackle ? amber : cyan;
			int count = evt.Kind == MatchEventKind.Goal ? 16 : 7;
			for (int i = 0; i < count; i++)
				for (int j = 0; j < bursts.Length; j++)
					if (!bursts[j].Active)
					{
						bursts[j].Launch(At(evt.Position, 0.28f), burstMaterial, evt.Kind == MatchEventKind.Goal ? 3.1f : 1.8f);
						break;
					}
		}

		/// <summary>
		/// Render and HandleEvent read the fields set here, so this must run before they do.
		/// </summary>
		void CreateMaterials()
		{
			metal = Lit("Black chrome steel", new Color(0.57f, 0.61f, 0.65f), 0.98f, 0.9f);
			dark = Lit("Graphite carbon", new Color(0.025f, 0.034f, 0.047f), 0.72f, 0.56f);
			deep = Lit("Shadowed machinery", new Color(0.012f, 0.017f, 0.025f), 0.65f, 0.45f);
			// A copy of the loaded ChromeFloor is used so the shared asset is not altered. Only
			// that copy is added here, because Lit already registers the materials it makes.
			var polishedSteel = Resources.Load<Material>("Materials/ChromeFloor");
			floor = polishedSteel != null ? new Material(polishedSteel) { name = "Polished arena steel" } :
				Lit("Polished arena steel", Color.white, 0.98f, 0.87f);
			if (polishedSteel != null) ownedMaterials.Add(floor);
			copper = Lit("Aged brass hardware", new Color(0.3f, 0.16f, 0.075f), 0.96f, 0.76f);
			white = Lit("Silver chrome edge", new Color(0.45f, 0.52f, 0.57f), 1f, 0.94f);
			brightSteel = Lit("Brushed silver highlights", new Color(0.49f, 0.53f, 0.57f), 1f, 0.93f);
			trim = Lit("Dark titanium trim", new Color(0.045f, 0.06f, 0.07f), 0.95f, 0.8f);
			athleteSteel = Lit("Athlete silver steel", new Color(0.48f, 0.52f, 0.56f), 0.92f, 0.83f);
			athleteTrim = Lit("Athlete dark titanium", new Color(0.13f, 0.17f, 0.2f), 0.4f, 0.58f);
			glass = Lit("Black glass visor", new Color(0.008f, 0.036f, 0.055f), 0.75f, 0.97f);
			// The two team colours stay cool electric cyan and warm signal amber.
			blue = Lit("Cold steel team mark", new Color(0.09f, 0.32f, 0.42f), 0.72f, 0.72f);
			red = Lit("Warm steel team mark", new Color(0.5f, 0.23f, 0.08f), 0.72f, 0.72f);
			teamBody[0] = blue; teamBody[1] = red;
			cyan = Unlit("Ion cyan", new Color(0.15f, 0.95f, 1f));
			amber = Unlit("Signal amber", new Color(1f, 0.49f, 0.13f));
			injuryRed = Unlit("Injury indicator red", new Color(1f, 0.06f, 0.04f));
			gold = Unlit("Gold", new Color(1f, 0.83f, 0.32f));
			edge = Unlit("Edge white", new Color(0.5f, 0.84f, 0.88f));
			shadow = Unlit("Ground shadow", new Color(0.035f, 0.055f, 0.065f));
			teamLight[0] = cyan; teamLight[1] = amber;
			personalAccent[0] = Lit("Jade enamel", new Color(0.055f, 0.3f, 0.24f), 0.8f, 0.8f);
			personalAccent[1] = Lit("Violet enamel", new Color(0.22f, 0.13f, 0.36f), 0.8f, 0.8f);
			personalAccent[2] = Lit("Rose enamel", new Color(0.37f, 0.15f, 0.23f), 0.8f, 0.8f);
			personalAccent[3] = Lit("Bronze enamel", new Color(0.38f, 0.23f, 0.1f), 0.9f, 0.82f);
			personalAccent[4] = Lit("Pearl enamel", new Color(0.37f, 0.39f, 0.34f), 0.8f, 0.84f);
			personalAccent[5] = Lit("Cobalt enamel", new Color(0.12f, 0.2f, 0.42f), 0.8f, 0.8f);
			// Overrides Unlit's default emissive (colour times 8) with much stronger values for
			// these three.
			if (cyan.HasProperty("_EmissiveColor")) cyan.SetColor("_EmissiveColor", new Color(90f, 2100f, 3000f));
			if (amber.HasProperty("_EmissiveColor")) amber.SetColor("_EmissiveColor", new Color(3000f, 720f, 35f));
			if (edge.HasProperty("_EmissiveColor")) edge.SetColor("_EmissiveColor", new Color(2600f, 2900f, 3200f));
			// Turn the steel textures into a chrome HDRP material
			// without replacing the rest of the existing floor shader.
			var steel = Resources.Load<Texture2D>("Art/ReferenceSteel");
			var steelMask = Resources.Load<Texture2D>("Art/IndustrialSteelMask");
			var steelNormal = Resources.Load<Texture2D>("Art/IndustrialSteelNormal");
			if (steel != null && floor.HasProperty("_BaseColorMap")) floor.SetTexture("_BaseColorMap", steel);
			if (steelMask != null && floor.HasProperty("_MaskMap")) { floor.SetTexture("_MaskMap", steelMask); floor.EnableKeyword("_MASKMAP"); }
			if (steelNormal != null && floor.HasProperty("_NormalMap"))
			{
				floor.SetTexture("_NormalMap", steelNormal);
				floor.SetFloat("_NormalScale", 0.08f);
				floor.EnableKeyword("_NORMALMAP");
			}
			// The same tiling on all three maps keeps colour, mask and normal detail aligned.
			var tile = new Vector2(3.25f, 6.5f);
			if (floor.HasProperty("_BaseColorMap")) floor.SetTextureScale("_BaseColorMap", tile);
			if (floor.HasProperty("_MaskMap")) floor.SetTextureScale("_MaskMap", tile);
			if (floor.HasProperty("_NormalMap")) floor.SetTextureScale("_NormalMap", tile);
			if (floor.HasProperty("_SmoothnessRemapMin")) floor.SetFloat("_SmoothnessRemapMin", 0.55f);
			if (floor.HasProperty("_SmoothnessRemapMax")) floor.SetFloat("_SmoothnessRemapMax", 0.9f);
			floor.SetFloat("_ReceivesSSR", 0f);
			// Re-runs HDRP's keyword and pass setup after the texture and property changes above.
			HDMaterial.ValidateMaterial(floor);
		}

		Material Lit(string name, Color color, float metallic, float smoothness)
		{
			// Falls back from HDRP to URP to the built-in Standard shader. Both _BaseColor and
			// _Color are set because the pipelines name the colour differently, and only
			// properties the shader has are written.
			var material = new Material(Shader.Find("HDRP/Lit") ?? Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard")) { name = name };
			if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
			if (material.HasProperty("_Color")) material.SetColor("_Color", color);
			if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", metallic);
			if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", smoothness);
			material.enableInstancing = true;
			ownedMaterials.Add(material);
			return material;
		}

		Material Unlit(string name, Color color)
		{
			// The emissive is set to colour times 8 where the shader supports it, so these read as
			// glowing under HDRP exposure.
			var material = new Material(Shader.Find("HDRP/Unlit") ?? Shader.Find("Unlit/Color")) { name = name };
			if (material.HasProperty("_UnlitColor")) material.SetColor("_UnlitColor", color);
			if (material.HasProperty("_Color")) material.SetColor("_Color", color);
			if (material.HasProperty("_EmissiveColor")) material.SetColor("_EmissiveColor", color * 8f);
			material.enableInstancing = true;
			ownedMaterials.Add(material);
			return material;
		}
	}
}
