// Imported by the kitchen slot controllers and used for nothing: declared so the using resolves.
namespace Com.Zenmetor.Minigames { }
