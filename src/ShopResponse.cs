using System;
using System.Collections.Generic;

/// <summary>
/// Prices and amounts arrive as strings; parse them before doing arithmetic or comparisons.
/// </summary>
[Serializable]
    public sealed class ShopItem
    {
        /// <summary>
        /// Current price of this item
        /// </summary>
        public string price_amount;
        /// <summary>
        /// Version of this item's image on the CDN
        /// </summary>
        public string image_version;
        public string text_lower;
        public string text_upper;
        public string price_unit;
        /// <summary>
        /// Ref-id used when to refer this item when redeeming
        /// </summary>
        public string ref_id;
        public string image_url;
        public string item_amount_extra_free;
        public string item_amount_total;
        public string price_amount_confirm;
        public string product_id;

    }

    /// <summary>
    /// shop_type is a plain int code, and image_version here belongs to the category image,
    /// separate from each item's own.
    /// </summary>
    [Serializable]
    public sealed class ShopCategory
    {
        public int shop_type;
        public string banner_url;
        public string image_version;
        public string image_url;
        public string name;
        public List<ShopItem> items;
    }

    [Serializable]
    public sealed class ShopResponse
    {
        public string status;
        /// <summary>
        /// 0: success, 1: unknown error, 2: invalid game user id, 3: invalid shop id, 4: insufficient diamond, 5: invalid receipt id, 6: invalid product id, 7: empty receipt id/signature, 10: OS not allowed (Win/iOS)
        /// </summary>
        public int status_no;
        public List<ShopCategory> shops;
    }
