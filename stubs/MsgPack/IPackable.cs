// Stand-in for MsgPack.Cli (not served here): objects that pack themselves.
namespace MsgPack
{
	public class PackingOptions
	{
	}

	public interface IPackable
	{
		void PackToMessage(Packer packer, PackingOptions options);
	}
}
