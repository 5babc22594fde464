// Stand-in for XfEffects' AutoFitFontSizeEffect: a routing effect that a platform would resolve to
// fit a label's font to its size; with no platform here it resolves to nothing.
using Xamarin.Forms;

namespace XfEffects.Effects
{
    public class AutoFitFontSizeEffect : RoutingEffect
    {
        public AutoFitFontSizeEffect() : base("XfEffects.AutoFitFontSizeEffect")
        {
        }
    }
}
