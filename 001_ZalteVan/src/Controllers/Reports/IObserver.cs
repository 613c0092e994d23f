/*
 * Observer that attaches to a Subject and receives plain, colored, or sound-linked text updates.
 */
using ZalteVan.Controllers.Reports.Observers;

namespace ZalteVan.Controllers.Reports
{
    internal interface IObserver
    {
        void AddSubject(Subject sub);
        void Update(string msg);
        void Update(ColorString msg);
        void Update(ISpaceSounder sounder, string msg);
    }
}
