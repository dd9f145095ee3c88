/*
 * Selects the adorner class AdornerDecoratorHelper creates. Each Description is the class name
 * relative to the assembly.
 */
using System.ComponentModel;

namespace norlelio.AdornerLayer
{
    public enum AdornerEnum
    {
        [Description("AdornerLayer.IconAdorner")]
        IconAdorner,

        [Description("AdornerLayer.FreeAdorner")]
        FreeAdorner
    }
}
