/*
 * Parameterless callback for ISystemMessages.OnFeaturesChanged; ISystemConfigurator uses
 * EventHandler for its event instead.
 */
namespace Valdaro.Interfaces
{
	public delegate void FeaturesChangedEventHandler();
}
