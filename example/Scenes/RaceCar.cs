// The in-race car model each configured car gets: the placeholder body and pilot helmet with the racing components
// (IRDS physics and AI, the game's controls, CarController, network view, engine sound), tuned from upgrade 0.
using UnityEngine;

namespace Example
{
	public static class RaceCar
	{
		public static GameObject Model(ConfigurationController.CarConfiguration car, Transform parent)
		{
			var go = new GameObject("Race Car " + car.id);
			go.transform.SetParent(parent, false);
			go.AddComponent<IRDSPlayerControlsRewired>();
			go.AddComponent<IRDSPlayerControls>();
			CarController controller = go.AddComponent<CarController>();
			go.AddComponent<PhotonView>();
			go.AddComponent<AutoStartEngine>();
			go.AddComponent<GiveBackCarControl>();
			go.AddComponent<AudioSource>();
			controller.bodyRenderers = new Renderer[] { Persistent.Model("Body", go.transform).GetComponent<MeshRenderer>() };
			Transform pilot = new GameObject("Pilot").transform;
			pilot.SetParent(go.transform, false);
			controller.helmetExternalRenderers = new Renderer[] { Persistent.Model("HelmetExternal", pilot).GetComponent<MeshRenderer>() };
			controller.helmetInternalRenderers = new Renderer[] { Persistent.Model("HelmetInternal", pilot).GetComponent<MeshRenderer>() };
			Kit.UI<AudioSource>("Engine Sound", go.transform);

			ConfigurationController.CarConfigurationUpgrade tune = car.GetCarUpgrade(0);
			if (tune != null)
			{
				go.GetComponent<IRDSCarControllInput>().topSpeedLimit = tune.topSpeed / 3.6f;
				IRDSDrivetrain drivetrain = go.GetComponent<IRDSDrivetrain>();
				drivetrain.maxPower = tune.enginePower * 1000f;
				drivetrain.maxTorque = tune.engineMaxTorque;
				drivetrain.finalDriveRatio = tune.finalGearRatio;
			}
			return go;
		}
	}
}
