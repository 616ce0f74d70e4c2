using Cairo;
using Vintagestory.API.Client;

namespace hudclock.src.TimeDialog
{
    /// <summary>
    /// The drawing half of the clock HUD: the season image and the room indicator icon.
    /// </summary>
    public partial class TimeDialog
    {
        /// <summary>
        /// Draws the image of the current season into the bounds of the image element.
        /// </summary>
        private void OnDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            // season is the field last set by GetSeasonAndTemperatureText. Drawing is skipped when
            // seasons are off or the season has no image.
            BitmapRef image = getCurrentSeasonImage(season);
            if (!IsSeasonEnabled || image == null)
            {
                return;
            }
            surface.Image(image, (int)currentBounds.drawX, (int)currentBounds.drawY, (int)currentBounds.InnerWidth, (int)currentBounds.InnerHeight);
        }

        /// <summary>
        /// Draws the room icon, shown while the player stands in a room.
        /// </summary>
        private void OnDrawRoomIndicator(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            // roomIcon is set in RenderTime just before this draw is registered. Null means there
            // is nothing to draw.
            if (roomIcon == null)
            {
                return;
            }
            surface.Image(roomIcon, (int)currentBounds.drawX, (int)currentBounds.drawY, (int)currentBounds.InnerWidth, (int)currentBounds.InnerHeight);
        }
    }
}
