/*
 * Contract for tree nodes: a list of T with parent, top and leaf queries.
 */
using System.Collections.Generic;

namespace ContManager
{
    public interface IComponent<T>: IList<T>
    {
        bool IsTop();

        T GetTop();

        int GetIndexInParent();

        T Parent { get; set; }

        bool IsLeaf { get; }
    }
}
