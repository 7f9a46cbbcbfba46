/*
 * A contract for objects whose enabled state can be read and set.
 */
namespace quarefen.core
{
	public interface IEnableable
	{
		bool IsEnabled { get; set; }
	}
}
