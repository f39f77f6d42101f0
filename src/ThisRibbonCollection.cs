/*
 * Exposes the add-in's ribbons through typed accessors; ETRibbon fetches that ribbon from the base
 * collection.
 */
namespace EltaVex
{
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : base(factory)
        {
        }

        internal ETRibbon ETRibbon
        {
            get { return this.GetRibbon<ETRibbon>(); }
        }
    }
}
