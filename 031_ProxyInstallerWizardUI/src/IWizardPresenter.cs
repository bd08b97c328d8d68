/*
 * Defines what every wizard page presenter provides: a page name and description, plus
 * asynchronous Load, SaveState, Validate and Cancel steps. WizardPagePresenter gives each step a
 * default that finishes without doing anything, so a page overrides only the steps it uses.
 * Subclasses set the name and description through the protected setters.
 */
using System;
using System.Threading.Tasks;

namespace ProxyInstallerWizardUI
{
    public interface IWizardPresenter
    {
        string PageName { get; }

        string PageDescription { get; }

        Task Load();
        Task SaveState();
        Task Validate();

        Task Cancel();
    }

    public class WizardPagePresenter:IWizardPresenter
    {
        public WizardPagePresenter()
        {
        }

        public string PageDescription { get; protected set; }

        public string PageName { get; protected set; }

        /// <summary>
        /// Each default runs an empty delegate on the thread pool and awaits it, so callers always
        /// get a task that completes without error.
        /// </summary>
        public virtual async Task Load()
        {
            await Task.Run(
                () =>
                {
                }
                );
        }

        public virtual async Task SaveState()
        {
            await Task.Run(
                () =>
                {
                }
                );
        }

        public virtual async Task Validate()
        {
            await Task.Run(
                () =>
                {
                }
                );
        }

        public virtual async Task Cancel()
        {
            await Task.Run(
                () =>
                {
                }
                );
        }
    }
}
