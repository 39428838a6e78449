/*
 * Tints a side-menu icon to match the drawable's state: disabled items turn grey, selected items
 * blue and all others white. On each state change, the colour is applied to the given ImageView as
 * a multiply colour filter.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Utils
{
    public class SideMenuStateDrawable : LayerDrawable
    {
        private Activity _context;
        private ImageView _container;

        public SideMenuStateDrawable(Drawable[] layers, Activity context, ImageView container) : base(layers)
        {
            _context = context;
            _container = container;
        }

        protected override bool OnStateChange(int[] states)
        {
            Color color;
            // The enabled check comes first, so a disabled item stays grey even when it is
            // selected.
            if (!states.Contains(global::Android.Resource.Attribute.StateEnabled))
            {
                color = _context.Resources.GetColor(Resource.Color.textgrey);
            }
            else if (states.Contains(global::Android.Resource.Attribute.StateSelected))
            {
                color = _context.Resources.GetColor(Resource.Color.primaryBlue);
            }
            else
            {
                color = _context.Resources.GetColor(Resource.Color.textwhite);
            }
            _container.SetColorFilter(color, PorterDuff.Mode.Multiply);

            return base.OnStateChange(states);
        }

        /// <summary>
        /// Android delivers state changes to OnStateChange only when the drawable reports itself as
        /// stateful.
        /// </summary>
        public override bool IsStateful => true;
    }
}
