// Stands in for the Supersonic ad SDK: the error and placement that its events carry.
public class SupersonicError {
	private readonly int _code;
	private readonly string _description;

	public SupersonicError( int code, string description ) {
		_code = code;
		_description = description;
	}

	public override string ToString() {
		return _code + ": " + _description;
	}
}

public class SupersonicPlacement {
	private readonly string _rewardName;
	private readonly int _rewardAmount;

	public SupersonicPlacement( string rewardName, int rewardAmount ) {
		_rewardName = rewardName;
		_rewardAmount = rewardAmount;
	}

	public string getRewardName() {
		return _rewardName;
	}

	public int getRewardAmount() {
		return _rewardAmount;
	}
}
