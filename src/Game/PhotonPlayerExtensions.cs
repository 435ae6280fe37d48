namespace Game
{
	/// <summary>
	/// String values kept in the player's custom properties, so that a change reaches the other
	/// copies through OnPhotonPlayerPropertiesChanged. A missing key reads as null.
	/// </summary>
	public static class PhotonPlayerExtensions
	{
		public static void SetStringProperty(this PhotonPlayer player, string key, string value)
		{
			var properties = new ExitGames.Client.Photon.Hashtable();
			properties[key] = value;
			player.SetCustomProperties(properties);
		}

		public static string GetStringProperty(this PhotonPlayer player, string key)
		{
			return player.customProperties[key] as string;
		}
	}
}
