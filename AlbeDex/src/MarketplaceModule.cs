/*
 * Connects the application to the launcher interfaces IProductCommunication and ILauncher through
 * nested types. ProductCommunication holds product details and the starting search context, and
 * relays two notifications. ReloadData handlers receive a UIRefreshEventArg when OnReload is
 * called, and OnContextChanged handlers receive the old and new contexts when
 * NotifySearchContextChanged is called. MarketplaceLauncher keeps a list of
 * MarketplaceContentHandler entries and answers download-completed and action queries from the
 * first entry whose ContentType matches the manifest's, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AOLLocalization;
using AlbeDex.WindowsClientAppContent;
using BelneLia.Exchange.Launcher;
using Unity;

namespace AlbeDex
{
    public class MarketplaceModule
    {
        public delegate void ContextChangedEventHander(object sender, ContextChangedExtArgs e);
        /// <summary>
        /// Event data for OnContextChanged, filled from NotifySearchContextChanged's arguments.
        /// </summary>
        public class ContextChangedExtArgs : EventArgs
        {
            public StartContext OldContext { get; set; }
            public StartContext NewContext { get; set; }
        }

        /// <summary>
        /// handle Launcher context
        /// </summary>
        public class ProductCommunication : IProductCommunication, System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// _IsLoadingData backs IsLoadingDataCompleted, and _IsJustRefreshSearch starts true
            /// and is copied into every reload event.
            /// </summary>
            private bool _IsLoadingData = false;
            private StartContext _SearchStartingContext;
            private bool _IsJustRefreshSearch = true;

            public ProductCommunication(StartContext context)
            {
                // Only stores the context; no event is raised.
                SearchStartingContext = context;
            }


            /// <summary>
            /// OnContextChanged forwards subscriptions to this private event, which only
            /// NotifySearchContextChanged raises.
            /// </summary>
            private event ContextChangedEventHander _DoContextChanged;
            public event ContextChangedEventHander OnContextChanged
            {
                add
                {
                    _DoContextChanged += value;
                }
                remove
                {
                    _DoContextChanged -= value;
                }
            }


            public void OnReload()
            {
                try
                {
                    // Copied to a local so that the null check and the call see the same delegate.
                    // Any exception, including one from a handler, is caught and discarded, so
                    // OnReload never throws. Handlers after a failing one in the chain are not
                    // called.
                    MarketplaceUIRefreshHander handler = CommandEvent;
                    if (handler != null)
                    {
                        UIRefreshEventArg arg = new UIRefreshEventArg();
                        arg.ProductCommunicator = this;
                        arg.IsJustRefreshSearch = this.IsJustRefreshSearch;
                        handler(this, arg);
                    }
                }
                catch
                {
                }
            }

            private event MarketplaceUIRefreshHander CommandEvent;
            public event MarketplaceUIRefreshHander ReloadData
            {
                add
                {
                    // Later subscribers are combined while holding a lock on the current delegate
                    // instance. After the last handler is removed the field is null again, so the
                    // next add goes through the else branch.
                    if (CommandEvent != null)
                    {
                        lock (CommandEvent)
                        {
                            CommandEvent += value;
                        }
                    }
                    else
                    {
                        // The first subscriber is stored as given.
                        CommandEvent = value;
                    }
                }
                remove
                {
                    // Removing while there are no subscribers does nothing.
                    if (CommandEvent != null)
                    {
                        lock (CommandEvent)
                        {
                            CommandEvent -= value;
                        }
                    }
                }
            }

            public bool IsLoadingDataCompleted
            {
                get { return _IsLoadingData; }
                set
                {
                    _IsLoadingData = value;
                    // Raises PropertyChanged on every set, even when the value has not changed.
                    RaisePropertyChanged("IsLoadingDataCompleted");
                }
            }
            
            //this property is true only when parameters in toolbar changed so don't need to search product manual
            public bool IsJustRefreshSearch
                {
                get { return _IsJustRefreshSearch;}
                set{_IsJustRefreshSearch = value;}
            }

            #region INotifyPropertyChanged Members

            /// <summary>
            /// Kept private and exposed only through the explicit INotifyPropertyChanged
            /// implementation, so subscribers must reach it through that interface.
            /// </summary>
            private event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
            {
                add
                {
                    PropertyChanged += value;
                }
                remove
                {
                    PropertyChanged -= value;
                }
            }

            public void RaisePropertyChanged(string propertyName)
            {
                // The name is checked by reflection against the public properties of the runtime
                // type. An unknown name throws ArgumentException even when there are no
                // subscribers.
                if (this.GetType().GetProperty(propertyName) == null)
                {
                    throw new ArgumentException("Property not found", propertyName);
                }

                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion

            #region IProductCommunication Members

            //final Apen Product display version 
            public string ProductDisplayVersion { get; set; }

            //final Apen Product internal version which is used to match between Visual studio build Version and DB database version
            public string ProductInternalVersion { get; set; }
            
            //final Apen Product name
            public string ProductName { get; set; }

            //start search context
            public StartContext SearchStartingContext
            {
                get { return _SearchStartingContext; }
                // Setting this raises nothing. NotifySearchContextChanged does the notifying and
                // does not update this property.
                set { _SearchStartingContext = value; }
            }

            //final client language
            public string UICulture { get; set; }

            //indicate marketplace help file path , not used by AOL because AOL didn't manage help
            public string HelpFilePath { get; set; }
            
            //notify client about context change
            public void NotifySearchContextChanged(StartContext newContext, StartContext oldContext)
            {
                // The arguments come in new-then-old order and are copied into
                // ContextChangedExtArgs by name; with no subscribers, nothing happens.
                if (_DoContextChanged != null)
                {
                    _DoContextChanged(this, new ContextChangedExtArgs() { NewContext  = newContext, OldContext = oldContext });
                }
            }

            #endregion
        }



        /// <summary>
        ///  The class implement ILauncher. It's an entry of app
        ///  store module
        /// </summary>
        public class MarketplaceLauncher : ILauncher
        {
           
            /// <summary>
            /// Both constructors start with an empty ContentHandlers list; the parameterless one
            /// leaves UnityContainer null.
            /// </summary>
            public MarketplaceLauncher(IUnityContainer container)
            {
                ContentHandlers = new List<MarketplaceContentHandler>();
                UnityContainer = container;
            }

            public MarketplaceLauncher()
            {
                ContentHandlers = new List<MarketplaceContentHandler>();
            }

            public List<MarketplaceContentHandler> ContentHandlers { get; private set;}
            public IUnityContainer UnityContainer { get; set; }
            public object sObjMainPath { get; set; }
            public Action<string> actionFlowsheetScreenOpen { get; set; }
        
            public void DownloadCompleted(IMarketplaceManifest manifest)
            {
                // When several entries share a ContentType, the earliest in the list wins. With no
                // match or a null DefaultAction nothing runs. The lambda reads
                // manifest.ContentType, so a null manifest with a non-empty list throws.
                MarketplaceContentHandler handler = ContentHandlers.FirstOrDefault(h => string.Equals(h.ContentType, manifest.ContentType, StringComparison.OrdinalIgnoreCase));

                if (handler != null && handler.DefaultAction != null)
                {
                    handler.DefaultAction(manifest);

                }
            }

            public List<LauncherAction> GetActions(IMarketplaceManifest manifest, List<LauncherAction> launchActionsList) 
            {
                // The caller's list is appended to and returned, not copied; a null argument gets
                // a fresh list. For example, a list holding one action plus a matching handler
                // with two actions returns that same list holding three.
                if (launchActionsList == null)
                {
                    launchActionsList = new List<LauncherAction>();
                }

                MarketplaceContentHandler mpHandler = ContentHandlers.FirstOrDefault(h => string.Equals(h.ContentType, manifest.ContentType, StringComparison.OrdinalIgnoreCase));
                if (mpHandler != null && mpHandler.AllActions != null)
                {
                    foreach (LauncherAction mpAction in mpHandler.AllActions)
                    {
                        launchActionsList.Add(mpAction);
                    }
                }

                return launchActionsList;
            }
        }

        //indicate the ContentHandler
        public class MarketplaceContentHandler
        {
            /// <summary>
            /// Compared with the manifest's ContentType ignoring case; the first handler in
            /// ContentHandlers with an equal value is used.
            /// </summary>
            public string ContentType { get; set; }

            //indicate content hanlder default action, but if switch down/up view, it's null
            public Action<IMarketplaceManifest> DefaultAction { get; set; }

            //indicate content hanlder default break up all actions
            public List<LauncherAction> AllActions { get; set; }
        }
    }
}
