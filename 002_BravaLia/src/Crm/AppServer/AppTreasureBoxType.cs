/*
 * Three-level menu structure: AppTreasureBoxInfo holds regions, each AppTreasureBoxRegion has an
 * ID, a title and items, and each AppTreasureBoxItem is a named picture with a link. Both list
 * levels start as empty lists rather than null, so a box with nothing in it can still be walked
 * without null checks.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    public class AppTreasureBoxItem
    {
        public string name { get; set; }
        public string imageUrl { get; set; }
        public string url { get; set; }

        public AppTreasureBoxItem()
        {
            this.name = String.Empty;
            this.imageUrl = String.Empty;
            this.url = String.Empty;
        }
    }

    public class AppTreasureBoxRegion
    {
        public int regionId { get; set; }
        public string title { get; set; }
        public List<AppTreasureBoxItem> items { get; set; }

        public AppTreasureBoxRegion()
        {
            this.regionId = 0;
            this.title = String.Empty;
            this.items = new List<AppTreasureBoxItem>();
        }
    }

    public class AppTreasureBoxInfo
    {
        public List<AppTreasureBoxRegion> regions { get; set; }

        public AppTreasureBoxInfo()
        {
            this.regions = new List<AppTreasureBoxRegion>();
        }
    }
}
