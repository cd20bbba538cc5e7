// Namespaces that the game's files import and take nothing from.
namespace King.Core.Job { }
namespace King.Core.Http { }
namespace King.Core.Unity.Loader { }
namespace King.Core.Unity.WebView { }
namespace King.Core.Facebook { }
namespace King.Core.Persistency.FileSystem { }
namespace KingApp { }
