/*
 * Internal grouped-node contract that adds a settable terminating-semicolon flag and, through
 * INodeEx, a parent setter.
 */
namespace Halfling.TreeData
{
	interface IGroupedNodeEx : IGroupedNode, INodeEx
	{
		bool HasTerminatingSemicolon { get; set; }
	}
}
