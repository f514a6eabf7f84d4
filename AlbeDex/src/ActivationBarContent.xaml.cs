/*
 * Code-behind for a user control whose expander state is persisted through IWorkspacePersist,
 * encoded as the integer 0 for expanded and 1 for collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using BelneLia.Visualisation.CommonShell;
using Unity;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.AlbeDex.AOLControls;

namespace AlbeDex
{
    /// <summary>
    /// The UserControl ActivationBarContent is xaml-implemented
    /// </summary>
    public partial class ActivationBarContent : UserControl, IWorkspacePersist
    {
        public ActivationBarContent()
        {
            InitializeComponent();
           
        }

        #region Implement IWorkspacePersist

        
        public object Save()
        {
            
            // Returned as a boxed int so that Restore can unbox it with a plain cast.
            return this.expander.IsExpanded ? 0 : 1;
        }

        /// <summary>
        /// obj must be a boxed int: 0 expands and any other value collapses. A null or a value of
        /// another type makes the cast throw.
        /// </summary>
        public void Restore(object obj)
        {
            //for fix AA180762
            if ((int)obj == 0)
            {
                this.expander.IsExpanded = true;
            }
            else
            {
                this.expander.IsExpanded = false;
            }
        }

        #endregion
    }
}
