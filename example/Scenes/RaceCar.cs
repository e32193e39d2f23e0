// The in-race car model each configured car gets: the placeholder body with the racing components (filled in with
// the race scene).
using UnityEngine;

namespace Example
{
	public static class RaceCar
	{
		public static GameObject Model(ConfigurationController.CarConfiguration car, Transform parent) =>
			Persistent.Model("Race Car " + car.id, parent);
	}
}
