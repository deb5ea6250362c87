/*
 * Exposes a brand's texts as a read-only value of type T.
 */
namespace Valnenix.Config.ConfigLoader.Types {
	public interface IBrandTexts<T> {
		T Texts { get; }
	}
}
