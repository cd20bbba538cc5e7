// Imported by ChefSlotQueueController and used for nothing: declared so the using resolves.
namespace LavaEngine.DataDriven { }
