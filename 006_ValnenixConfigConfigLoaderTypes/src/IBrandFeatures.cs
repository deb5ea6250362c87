/*
 * Exposes a brand's features as a read-only value of type F.
 */
namespace Valnenix.Config.ConfigLoader.Types {
	public interface IBrandFeatures<F> {
		F Features { get; }
	}
}
