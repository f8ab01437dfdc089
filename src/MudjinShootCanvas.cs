/*
 * Keeps the score over MudjinShoot targets. Each DespawnStart of a dead target adds points times a
 * combo multiplier, and a target that despawns alive resets the combo. Reset stores a new best
 * score in game data and refills the player's action points. updateDisplay rewrites the texts
 * after every change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
	public class MudjinShootCanvas : MonoBehaviour
	{
		public Text Score;
		public Text BestScore;
		public Text Combo;

        [GameDataVar(GameDataVarList.Var.EType.Int)]
        public string BestScoreVar;

		public int MaxComboMultiplier = 4;
		public int ConsecutiveHitStep = 2;
		public int ScoreIncrement = 50;

		private int m_score;
		private int m_comboMultiplier = 1;
		private int m_consecutiveHit;

		private bool m_hasBestScore;
		private int m_bestScore;

		public void Reset()
		{
			// After any Reset the best score is shown, even if it is still zero.
			m_hasBestScore = true;
			if (m_score > m_bestScore)
			{
				m_bestScore = m_score;
				GameDataManager.Singleton.CurrentData.SetIntVariable(BestScoreVar, m_score);
				GameDataManager.Singleton.Save();
			}
			m_score = 0;
			m_comboMultiplier = 1;
			m_consecutiveHit = 0;
			updateDisplay();

			FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
			action.Target = Player.Singleton;
			action.FeatureType = EFeatureType.ActionPoints;
			action.Operation = EOperationType.Set;
			action.Reason = EFeatureChangeReason.Undefined;
			action.Source = Player.Singleton;
			// Set to MaxValue so the player starts the next run with full action points.
			action.BaseModifier = Player.Singleton.ActionPointsFeature.MaxValue;
			action.Start();
		}

		private void OnDestroy()
		{
			Score = null;
			BestScore = null;
			Combo = null;
		}

		private void Start()
		{
			m_bestScore = GameDataManager.Singleton.CurrentData.GetIntVariable(BestScoreVar);
			// No best score is shown until one above zero has been saved.
			m_hasBestScore = (m_bestScore > 0);

			updateDisplay();
		}

		private void OnEnable()
		{
			EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}

		private void OnDisable()
		{
			EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
		}

		private void onDespawnStartEventHandler(PankapuEventArgs args)
		{
			DespawnStartEvent e = (args.Event as DespawnStartEvent);
			MudjinShoot actor = (e.Target as MudjinShoot);
			if (actor)
			{
				if (actor.IsDead)
				{
					m_consecutiveHit++;
					m_score += ScoreIncrement * m_comboMultiplier;
					// With ConsecutiveHitStep 2 the third kill raises the multiplier, after
					// scoring at the old rate: kills earn 50, 50, 50, then 100 each, capped by
					// MaxComboMultiplier.
					if (m_consecutiveHit > ConsecutiveHitStep)
					{
						m_comboMultiplier = Mathf.Min(MaxComboMultiplier, m_comboMultiplier+1);
						m_consecutiveHit = 0;
					}
					updateDisplay();
				}
				else
				{
					m_comboMultiplier = 1;
					m_consecutiveHit = 0;
					updateDisplay();
				}
			}
		}

		private void updateDisplay()
		{
			// A score of 350 shows as 00350, and a multiplier of 3 shows as x03.
			Score.text = m_score.ToString("00000");
			if (m_comboMultiplier > 1)
			{
				Combo.gameObject.SetActive(true);
				Combo.text = "x" + m_comboMultiplier.ToString("00");
			}
			else
			{
				Combo.gameObject.SetActive(false);
			}

			BestScore.gameObject.SetActive(m_hasBestScore);
			BestScore.text = m_bestScore.ToString("00000");
		}
	}
}
