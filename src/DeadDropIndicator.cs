/*
 * Spatial indicator with no behaviour beyond SpatialIndicator's.
 */
using UnityEngine;

public class DeadDropIndicator : SpatialIndicator
{
}
