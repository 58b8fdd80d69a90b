/*
 * A reward carrying a name and two amounts, which the example prints as an amount and its total.
 */
namespace TordeRel.AdProvider {
	public class PlayerReward {
		public string name;
		public int currentAmount;
		public int totalAmount;

		public PlayerReward( string name, int currentAmount, int totalAmount ) {
			this.name = name;
			this.currentAmount = currentAmount;
			this.totalAmount = totalAmount;
		}
	}
}
