/*
 * Subclass of the WPF MultiBinding whose constructors take one to four child bindings and add them
 * to Bindings in argument order; that order is the order of the values array a multi-value
 * converter receives, so swapping arguments swaps the converter's inputs.
 */
using System.Windows.Data;

namespace Konwerter.View.Behaviors
{
    public class MultiBinding : System.Windows.Data.MultiBinding
    {

        public MultiBinding(BindingBase b1)
        {
            this.Bindings.Add(b1);
        }

        public MultiBinding(BindingBase b1, BindingBase b2)
        {
            this.Bindings.Add(b1);
            this.Bindings.Add(b2);
        }

        public MultiBinding(BindingBase b1, BindingBase b2, BindingBase b3)
        {
            this.Bindings.Add(b1);
            this.Bindings.Add(b2);
            this.Bindings.Add(b3);
        }

        public MultiBinding(BindingBase b1, BindingBase b2, BindingBase b3, BindingBase b4)
        {
            this.Bindings.Add(b1);
            this.Bindings.Add(b2);
            this.Bindings.Add(b3);
            this.Bindings.Add(b4);
        }
    }
}
