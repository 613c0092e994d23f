/*
 * Report manager contract: it keeps game-history strings and draws them and a tooltip each frame.
 * It also runs a full-report view that can be shown or hidden, paged, scrolled by line and toggled
 * to a big mode. Restore takes another instance of the same interface.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace ZalteVan.Controllers.Reports
{
    public interface IGameObserverManager
    {
        void Initialize(GraphicsDevice device);

        List<string> GetGameHistory();

        void Draw(GameTime gameTime);

        void Restore(IGameObserverManager gom);

        IEnumerable<string> GameHistoryCopy();

        void Clear();

        int GetFullReportHeight();

        void SetDisplayFullReport(bool show);

        bool GetDisplayFullReport();

        void FullReportPageUp();
        void FullReportPageDown();
        void FullReportLineUp();
        void FullReportLineDown();

        void FullReportToggleBigMode();
        bool FullReportIsBigMode();

        void DrawTooltip(GameTime gameTime);
    }

}
