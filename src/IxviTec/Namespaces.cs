// Namespaces that the usings of the device files name; no type of theirs is used.
namespace IxviTec.Server.CommGate { }
namespace IxviTec.Server.Connections { }
namespace IxviTec.Server.Interfaces { }
namespace IxviTec.Common { }
namespace IxviTec.Client.Utils { }
