/*
 * Holds the list of permanent bundles from a server response.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public sealed class UpdatePermanentBundleResponse {
	public List<BundleObject> permanent_bundle;
}
