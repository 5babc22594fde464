/*
 * Declares two calls that switch layout direction to right-to-left or left-to-right.
 */
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell
{
    public interface IFlowDirectionManager
    {
        void SetLayoutRtl();

        void SetLayoutLtr();
    }
}
