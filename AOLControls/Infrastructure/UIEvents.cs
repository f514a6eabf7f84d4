using System;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Events;

namespace BelneLia.AlbeDex.UI.Infrastructure
{
    #region Drawing palette queries
    /// <summary>The drawing surface asks the main window which cursor the armed palette tool wants.</summary>
    public class QueryCursorEvent : CompositePresentationEvent<RetrieveCursorEventArgs> { }

    public class RetrieveCursorEventArgs : EventArgs
    {
        public Cursor Cursor { get; set; }
    }

    /// <summary>The drawing surface asks which palette tool (a PaletteFlag name) is armed.</summary>
    public class QueryPaletteEvent : CompositePresentationEvent<QueryPaletteEventArgs> { }

    public class QueryPaletteEventArgs : EventArgs
    {
        public string Flag { get; set; }
    }

    /// <summary>The drawing surface asks the main window to disarm the palette; Result tells whether a tool was armed.</summary>
    public class ResetCursorEvent : CompositePresentationEvent<ResetCursorEventArgs> { }

    public class ResetCursorEventArgs : EventArgs
    {
        public bool Result { get; set; }
    }

    /// <summary>The tools of the drawing palette.</summary>
    public enum PaletteFlag
    {
        Form,
        Tag,
        Image,
        Line,
        Label,
        Button,
        Grid,
        Save,
        Cut,
        Copy,
        Paste,
        Delete
    }
    #endregion

    #region Project object changes
    /// <summary>A project object was renamed (ObjectType e.g. ConfigurationNode).</summary>
    public class ObjectRenameEvent : CompositePresentationEvent<ObjectRenameEventArgs> { }

    public class ObjectRenameEventArgs : EventArgs
    {
        public string ObjectType { get; set; }
        public object OldName { get; set; }
        public object NewName { get; set; }
    }

    /// <summary>A project object was deleted (ObjectType DeleteModel, DeleteEOModel, DeleteGraphic).</summary>
    public class ObjectDeleteEvent : CompositePresentationEvent<ObjectDeleteEventArgs> { }

    public class ObjectDeleteEventArgs : EventArgs
    {
        public string ObjectType { get; set; }
        public object Name { get; set; }
    }

    /// <summary>The project's objects changed (ObjectType ChangeModels, ChangeGraphics, Changes).</summary>
    public class ObjectChangeEvent : CompositePresentationEvent<ObjectChangeEventArgs> { }

    public class ObjectChangeEventArgs : EventArgs
    {
        public string ObjectType { get; set; }
        public object Name { get; set; }
    }

    /// <summary>A model node changed (Type AddEOSubNode, DeleteSubEOModel, Rename, Delete).</summary>
    public class AOLUpdateModelNodeEvent : CompositePresentationEvent<AOLUpdateModelNodeEventArgs> { }

    public class AOLUpdateModelNodeEventArgs : EventArgs
    {
        public string Type { get; set; }
        public string SFileName { get; set; }
        public string SNewFileName { get; set; }
    }

    /// <summary>A user graphic node changed (Type AddNew, Rename, Delete).</summary>
    public class AOLUpdateUserUINodeEvent : CompositePresentationEvent<AOLUpdateUserUINodeEventArgs> { }

    public class AOLUpdateUserUINodeEventArgs : EventArgs
    {
        public string Type { get; set; }
        public string SFileName { get; set; }
        public string SNewFileName { get; set; }
    }
    #endregion
}
