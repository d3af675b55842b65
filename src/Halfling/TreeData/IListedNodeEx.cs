/*
 * Internal listed-node contract that adds a settable terminating-comma flag and, through INodeEx,
 * a parent setter.
 */
namespace Halfling.TreeData
{
	interface IListedNodeEx : IListedNode, INodeEx
	{
		bool HasTerminatingComma { get; set; }
	}
}
