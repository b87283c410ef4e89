/*
 * Installs the general bindings into this scene's container with argument 16, then makes that
 * container the active one for ExtInjection.
 */
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, 63, false)]
public class LoadSceneSceneInstaller : MonoInstaller<MainMenuSceneInstaller>
{
	public override void InstallBindings()
	{
		GeneralDependencies.GeneralBindings(base.Container, 16);
		ExtInjection.SetActiveContainer(base.Container);
	}
}
