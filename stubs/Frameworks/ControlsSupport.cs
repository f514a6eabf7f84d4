// Stand-in for the maker's control support library (BelneLia.Visualisation.Controls.Support and
// BelneLia.Visualisation.Infrastructure.Wpf), which no registry serves: language selection, commands, event relay args.
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Input;
using Microsoft.Win32;

namespace BelneLia.Visualisation.Controls.Support
{
    public static class AspenHelpers
    {
        /// <summary>Registry value holding the user's three-letter language code (ENG, DEU, JPN, ...).</summary>
        public const string LanguageRegistryPath = @"HKEY_CURRENT_USER\Software\BelneLia\Engineering\Language";

        /// <summary>
        /// Sets the thread's UI culture and culture to the language chosen in the registry, or else to
        /// the Windows UI language; an unknown code gives en-US.
        /// </summary>
        public static void ApplyAspenLanguageSelection()
        {
            string sCode = null;
            try
            {
                sCode = Registry.GetValue(LanguageRegistryPath, null, null) as string;
            }
            catch (Exception)
            {
                sCode = null;       // no registry here: fall back to the UI language
            }
            if (string.IsNullOrEmpty(sCode))
                sCode = Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName;

            string sCulture;
            switch (sCode.ToUpperInvariant())
            {
                case "FRA": sCulture = "fr-FR"; break;
                case "ITA": sCulture = "it-IT"; break;
                case "DEU": sCulture = "de-DE"; break;
                case "SPA": sCulture = "es-ES"; break;
                case "JPN": sCulture = "ja-JP"; break;
                case "CHS": sCulture = "zh-CN"; break;
                case "KOR": sCulture = "ko-KR"; break;
                case "RUS": sCulture = "ru-RU"; break;
                case "PTB": sCulture = "pt-BR"; break;
                default: sCulture = "en-US"; break;
            }

            CultureInfo culture;
            try
            {
                culture = CultureInfo.CreateSpecificCulture(sCulture);
            }
            catch (CultureNotFoundException)
            {
                culture = new CultureInfo("en-US");
            }
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}

namespace BelneLia.Visualisation.Controls.Support.Commands
{
    /// <summary>An ICommand that runs an action with no parameter; always executable.</summary>
    public class ActionCommand : ICommand
    {
        private readonly Action m_Action;

        public ActionCommand(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            m_Action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Action();
        }
    }

    /// <summary>An ICommand that passes its parameter to an action; always executable.</summary>
    public class RelayActionCommand<T> : ICommand
    {
        private readonly Action<T> m_Action;

        public RelayActionCommand(Action<T> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            m_Action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Action(parameter == null ? default(T) : (T)parameter);
        }
    }
}

namespace BelneLia.Visualisation.Infrastructure.Wpf
{
    /// <summary>Carries the original event arguments of a relayed WPF event.</summary>
    public class DelegateEventArgs<T> : EventArgs where T : EventArgs
    {
        public DelegateEventArgs(T originalEventArgs)
        {
            OriginalEventArgs = originalEventArgs;
        }

        public T OriginalEventArgs { get; private set; }
    }
}
