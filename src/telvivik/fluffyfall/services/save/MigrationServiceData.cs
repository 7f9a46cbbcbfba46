/*
 * Empty settings type that MigrationService takes as its settings parameter.
 */
using quarefen.core;
using telvivik.fluffyfall.challenges;
using UnityEngine;

namespace telvivik.fluffyfall.services.save
{
    public class MigrationServiceData : ServiceSettings
    {

    }
}
