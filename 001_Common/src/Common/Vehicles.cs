namespace Common {
	/// <summary>
	/// Vehicle types, the slot index in Game_Map.vehicles and the type switched on in Game_Vehicle.
	/// </summary>
	public static class Vehicles {
		public const int WaterBoat = 0;
		public const int WaterShip = 1;
		public const int Air = 2;
	}
}
