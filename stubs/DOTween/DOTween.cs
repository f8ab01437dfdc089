// Stand-in for DG.Tweening (DOTween, tweening engine): src only imports the namespace and starts no tween, so it holds just the namespace's main class.
namespace DG.Tweening
{
	public static class DOTween
	{
	}
}
