/*
 * Navigation-center tree view that Unity builds through the marked constructor, injecting its view
 * model and setting a fixed header and key.
 */
using System.Reflection;
using AOLLocalization;
using BelneLia.Visualisation.CommonShell;
using Unity;

namespace AlbeDex
{
    /// <summary>
    /// Implement the view for navigation center
    /// </summary>
    public class PSVTreeNavigatorView : TreeNavigatorView
    {
        [InjectionConstructor]
        public PSVTreeNavigatorView(SimpleTreeNavigatorViewModel vm)
        {           
            ViewModel = vm;
            Header = "Module";
            Key = "PSVPlus";
        }  
    }
}
