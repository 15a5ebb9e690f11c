/*
 * Supplies the base GameService with this game's id and product number, and for each deployment
 * environment it gives the service, requirements and gameplay hosts. Production gets the
 * production endpoints, and every other environment gets the development ones.
 */
using System;

/// <summary>
/// The game's own client of the game web service: its identity and the hosts of each deployment
/// environment.
/// </summary>
public class VelocityService :
	GameService
{
	const string ServiceHost = "https://game.service.example";

	#region Instance Properties

	public override string GameId { get { return "VL"; } }
	public override int ProductId { get { return 7; } }

	#endregion

	#region Instance Methods

	/// <summary>
	/// Any environment other than Production resolves to the development path, whatever its value.
	/// The requirements file and the gameplay host below split the same two ways.
	/// </summary>
	protected override string GetServiceUrl (DeploymentEnvironment environment) {
		return environment == DeploymentEnvironment.Production
			? ServiceHost + "/prod/service"
			: ServiceHost + "/dev/service";
	}

	protected override string GetRequirementsUrl (DeploymentEnvironment environment) {
		return environment == DeploymentEnvironment.Production
			? ServiceHost + "/requirements/prod.xml"
			: ServiceHost + "/requirements/dev.xml";
	}

	protected override string GetGameplayHost (DeploymentEnvironment environment) {
		return environment == DeploymentEnvironment.Production
			? "play.service.example"
			: "play-dev.service.example";
	}

	/// <summary>
	/// A store without a case of its own gets the generic download page rather than an error.
	/// </summary>
	protected override string GetStoreUrl (DistributionService store) {
		switch (store) {
			case DistributionService.AppStore:
				return "https://apps.store.example/velocity";
			case DistributionService.GooglePlay:
				return "https://play.store.example/velocity";
			case DistributionService.AmazonAppstore:
				return "https://amazon.store.example/velocity";
			default:
				return "https://game.service.example/download";
		}
	}

	#endregion
}
