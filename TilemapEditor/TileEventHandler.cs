/*
 * Delegate signatures for the editor's tile events, each pairing a sender with an event-args
 * class; the solid-paste handler takes TileMoveEventArgs instead of a paste-specific type.
 */
namespace TilemapEditor
{
    public delegate void TileEventHandler(object sender, TileEventArgs e);
    public delegate void TileHoverEventHandler(object sender, TileHoverEventArgs e);
    public delegate void TileFloatPasteEventHandler(object sender, TileFloatPasteEventArgs e);
    public delegate void TileSolidPasteEventHandler(object sender, TileMoveEventArgs e);
    public delegate void TilesSelectedEventHandler(object sender, TilesSelectedEventArgs e);
    public delegate void TilesSelectingEventHandler(object sender, TilesSelectingEventArgs e);
}
