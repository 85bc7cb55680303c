/*
 * Adds no state or behaviour to ViewModelBase; the constructor is empty.
 */
using SyvaNix.ViewModels.Base;

namespace SyvaNix.ViewModels.WizardSteps
{
    public class WizardWelcomeViewModel:ViewModelBase
    {
        public WizardWelcomeViewModel()
        {

        }

    }
}
