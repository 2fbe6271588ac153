/*
 * Declares a generic tree contract for components (children, parent, top, index) and enums for
 * selection kind, view kind and scroll direction.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
	/// <summary>
	/// Component tree: child access, parent and top lookup
	/// </summary>
	public interface IComponent<T>
	{
		T GetChild(int i);

		int GetChildCount();

		T Parent
		{
			get;
			set;
		}

		void AddComponent(T o);

		void InsertComponent(T o, int idx);

		bool RemoveComponent(T o);

		void RemoveAllComponents();

		bool IsTop();

		T GetTop();

		int GetIndex();
	}

	public enum SelectionType
	{
		EGroup = 0,
		ESingle,
	}


	public enum ViewType : byte
	{
		EUnknownView = 0,
		EPhysicalView = 1,
		ELogicalView = 2,
	}

	/// <summary>
	/// Values are bits, so ELeft | EUp gives 10; ENone is 1, not 0.
	/// </summary>
	[Flags]
	public enum ScrollDirection
	{
		ENone = 1,
		ELeft = 2,
		ERight = 4,
		EUp = 8,
		EDown = 16,
	}
}
