/*
 * Holds the list of event bundles from a server response.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public sealed class UpdateEventBundleResponse {
	public List<BundleObject> event_bundle;
}
