namespace Autodesk.AutoCAD.Runtime { }
namespace Autodesk.AutoCAD.ApplicationServices { }
namespace Autodesk.AutoCAD.ApplicationServices.Core { }
namespace Autodesk.AutoCAD.DatabaseServices { }
namespace Autodesk.AutoCAD.EditorInput { }
namespace Autodesk.AutoCAD.Geometry { }
namespace Autodesk.AutoCAD.Colors { }
namespace Autodesk.AutoCAD.Windows { internal class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Pipes { internal class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Customization { }
namespace Autodesk.AutoCAD.Internal { internal class NamespaceMarker { } }
namespace Autodesk.AutoCAD.GraphicsInterface { internal class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Interop { }
