/*
 * Network connection kinds: Unknown is -1, NoNetwork 0, and the rest count upward from 1.
 */
namespace SoltaRel.Models
{
	internal enum NetworkStatus
	{
		Unknown = -1,
		NoNetwork,
		NetworkAvailable,
		Wifi,
		CellNetwork,
		CellEdgeNetwork,
		Cell3GNetwork,
		Cell4GNetwork
	}
}
