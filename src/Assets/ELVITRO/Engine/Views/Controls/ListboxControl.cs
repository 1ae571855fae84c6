/*
 * Declares an empty control class that holds no state and has only a parameterless constructor.
 */
using UnityEngine;

namespace Assets.ELVITRO.Engine.Views.Controls
{
    class ListboxControl
    {
        public ListboxControl()
        {
        }
    }
}
