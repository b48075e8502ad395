// Namespaces that the scripts import but take nothing from.
namespace HVR.Extras { }
namespace MyTools { }
namespace Soldevo.Tools.Debug { }
