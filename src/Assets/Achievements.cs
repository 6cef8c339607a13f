// The achievements AchievementManager keeps: an achievement unlocks when its condition holds; SteamAchievement's condition is a Steam stat of that name above zero.
using Steamworks;

namespace AchievementSystem.Achievements {
	public abstract class Achievement {
		public bool Unlocked;

		public abstract bool EvaluateCondition();

		public virtual void Unlock() {
			Unlocked = true;
		}

		public virtual void Clear() {
		}
	}

	public class SteamAchievement : Achievement {
		public string ID;
		private string condition;

		public SteamAchievement(string condition) {
			this.condition = condition;
		}

		public override bool EvaluateCondition() {
			int value;
			return !Unlocked && SteamUserStats.GetStat(condition, out value) && value > 0;
		}

		public override void Unlock() {
			SteamManager.UnlockAchievement(ID);
			base.Unlock();
		}

		public override void Clear() {
			SteamUserStats.ClearAchievement(ID);
			SteamUserStats.StoreStats();
		}
	}
}
