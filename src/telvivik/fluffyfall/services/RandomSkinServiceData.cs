/*
 * Empty settings asset that gives RandomSkinService its settings type and asset menu entry.
 */
using quarefen.core;
using System;

using telvivik.fluffyfall.challenges;

using UnityEngine;

namespace telvivik.fluffyfall.services
{
    [CreateAssetMenu(menuName = "Services/Random Skin Data")]
    public class RandomSkinServiceData : ServiceSettings
    {

    }
}
