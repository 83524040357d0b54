namespace Water.Items {
	/// <summary>
	/// Items that carry a free-form string in their level data.
	/// </summary>
	public interface ICustomData {
		string GetCustomData();
	}
}
