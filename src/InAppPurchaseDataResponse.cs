/*
 * Holds the shop's first-time and sale promotions, both keyed by string, together with the list of
 * purchase packs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Object structure/representation of the server's in-app purchase data response
public sealed class InAppPurchaseDataResponse
{
    /// <summary>
    /// Every collection starts empty rather than null.
    /// </summary>
    public Dictionary<string,StarterPackPromotion> first_time_promos = new Dictionary<string, StarterPackPromotion>();
    public Dictionary<string,PrismPromotion> sale_promos = new Dictionary<string, PrismPromotion>();
    public List<MInAppPurchasePackData> packs = new List<MInAppPurchasePackData>();
}
