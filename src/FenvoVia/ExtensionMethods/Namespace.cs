// Imported by the game's files; nothing is taken from it.
namespace FenvoVia.ExtensionMethods { }
