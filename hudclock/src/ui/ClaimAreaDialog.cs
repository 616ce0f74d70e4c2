/*
 * A HUD element in the top-right corner that shows who owns the claim at the player's block
 * position. WithShowClaimArea switches it on or off. It first cancels any running listeners. When
 * switched on, it checks claims at once and then every 3 seconds, and adjusts its position every
 * 100 ms. When switched off, it closes. Each check that finds a claim rebuilds the composer with
 * the owner's name and opens the HUD. A check that finds none clears the name and closes it.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace hudclock.src.ui
{
    class ClaimAreaDialog : HudElement
    {
        public override string ToggleKeyCombinationCode => "ClaimedAreaHud";

        /// <summary>
        /// Setting this property directly starts or stops no listeners. Only WithShowClaimArea does
        /// that.
        /// </summary>
        public bool ShowClaimArea { get; set; }

        /// <summary>
        /// A listener id of 0 means no listener is registered.
        /// </summary>
        private long composerTickListenerId;
        private long claimInfoTickListenerId;
        private ElementBounds DialogBounds { get; set; }
        private ElementBounds BgBounds { get; set; }

        private GuiComposer guiComposer;
        private string currentClaimedBy = "";
        public ClaimAreaDialog(ICoreClientAPI capi) : base(capi)
        {
        }
        public void WithShowClaimArea(bool value)
        {
            ShowClaimArea = value;

            // Both listeners are removed before UpdateClaimDialog runs, so repeated calls never
            // stack duplicate listeners. When the HUD is turned off, they stay removed.
            if (claimInfoTickListenerId > 0)
            {
                capi.Event.UnregisterGameTickListener(claimInfoTickListenerId);
                claimInfoTickListenerId = 0;
            }

            if (composerTickListenerId > 0)
            {
                capi.Event.UnregisterGameTickListener(composerTickListenerId);
                composerTickListenerId = 0;
            }

            UpdateClaimDialog();
        }

        private void UpdateClaimDialog()
        {
            if (ShowClaimArea)
            {
                capi.Logger.Debug("Show claim info");
                // This immediate call with a dummy tick makes the HUD appear without waiting for
                // the first 3-second interval.
                RequestClaimInfoOfPlayerPosition(0);

                claimInfoTickListenerId = capi.Event.RegisterGameTickListener(RequestClaimInfoOfPlayerPosition, 3000);
                composerTickListenerId = capi.Event.RegisterGameTickListener(CheckComposer, 100);
            }
            else
            {
                capi.Logger.Debug("Hide claim info");
                if (IsOpened())
                {
                    ClearAndClose();
                }
            }
        }

        void RequestClaimInfoOfPlayerPosition(float gameTick)
        {
            // hole claim info der Spielerposition
            var selectedPos = capi.World.Player.Entity.Pos.AsBlockPos;
            // When several claims cover the block, only the first claim's owner is shown.
            var claims = capi.World.Claims.Get(selectedPos);
            if (claims != null && claims.Length > 0)
            {
                currentClaimedBy = claims[0].LastKnownOwnerName;
                // The HUD is rebuilt on every check while the player stands in a claim, so the
                // name changes when they move into another owner's claim.
                ComposeClaimInfoHud();
                if (!IsOpened())
                {
                    TryOpen();
                }
            }
            else if ((claims == null || claims.Length == 0) && IsOpened())
            {
                // Leaving a claimed area clears the stored owner and hides the HUD.
                ClearAndClose();
            }
        }

        void ClearAndClose()
        {
            currentClaimedBy = "";
            TryClose();
        }

        void ComposeClaimInfoHud()
        {
            // The dialog is anchored to the right top of the screen and shifted down by the
            // standard screen padding.
            DialogBounds = ElementStdBounds.AutosizedMainDialog
                  .WithAlignment(EnumDialogArea.RightTop)
                  .WithFixedAlignmentOffset(0,
                  GuiStyle.DialogToScreenPadding);

            BgBounds = new ElementBounds();
            // The background grows to fit the text line, with 5 units of padding on each side.
            BgBounds.BothSizing = ElementSizing.FitToChildren;
            BgBounds.WithFixedPadding(5, 5);

            var textBounds = ElementBounds.Fixed(EnumDialogArea.LeftTop, 0, 0, 300, 24);
            CairoFont.WhiteSmallishText().Orientation = EnumTextOrientation.Center;
            guiComposer = capi.Gui.CreateCompo(ToggleKeyCombinationCode, DialogBounds);

            guiComposer
                .AddGameOverlay(BgBounds)
                .BeginChildElements(BgBounds)
                    .AddStaticTextAutoBoxSize(
                        Lang.Get(UiResources.CAPTION_CLAIMED_BY, currentClaimedBy),
                        CairoFont.WhiteSmallishText(),
                        EnumTextOrientation.Center,
                        textBounds,
                        "playerClaimNfo")
                .EndChildElements();
            // Each build replaces SingleComposer, which is the composer that IsOpened, TryOpen and
            // CheckComposer use.
            SingleComposer = guiComposer.Compose();
        }



        /// <summary>
        /// Opens the hud only if the claim area should be shown
        /// </summary>
        /// <returns></returns>
        public override bool TryOpen()
        {
            // This keeps the HUD closed while showing is disabled, whoever calls TryOpen.
            if (ShowClaimArea)
            {
                return base.TryOpen();
            }
            return false;
        }

        private void CheckComposer(float dt)
        {
            if (IsOpened())
            {
                List<ElementBounds> dialogBoundsAtRight = capi.Gui.GetDialogBoundsInArea(EnumDialogArea.RightTop);

                // The offset is reset to 0 on each tick, so with no other top-right dialog the HUD
                // returns to the corner. Example: another dialog at absY 10 with OuterHeight 200
                // sets the offset to 210 plus the padding.
                SingleComposer.Bounds.absOffsetY = 0;
                for (int i = 0; i < dialogBoundsAtRight.Count; i++)
                {
                    // The HUD's own bounds appear in the list too and are skipped by reference.
                    if (dialogBoundsAtRight[i] == SingleComposer.Bounds)
                    {
                        continue;
                    }

                    var bounds = dialogBoundsAtRight[i];

                    SingleComposer.Bounds.absOffsetY = bounds.absY + bounds.OuterHeight + GuiStyle.DialogToScreenPadding;
                    // Only the first other dialog found is used for the offset.
                    break;
                }
            }

        }


    }
}
