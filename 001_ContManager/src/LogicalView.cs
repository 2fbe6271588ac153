/*
 * A GenericView whose draw parameters use the logical view type.
 */
using System.Windows.Forms;

namespace ContManager
{
    public class LogicalView: GenericView
    {
        public LogicalView()
        {
            viewDrawParams = new DrawParams(ViewType.ELogicalView);
        }
    }
}
