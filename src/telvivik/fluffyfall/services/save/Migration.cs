/*
 * Save migrations, each of which tries to load an older save file and convert it into the current
 * Save.Content, reporting the result through a callback. Migration_0_to_1_0_13 reads JSON with a
 * JsonFileSaver typed to the current content, so nothing is converted. Migration_1_To_1_0_13 reads
 * a binary file typed to the data namespace's Save.Content. It then copies every field it handles,
 * and every nested list item, into new current types. MigrationIndex identifies each migration in
 * MigrationService logs.
 */
using UnityEngine;

using quarefen.saver;
using telvivik.fluffyfall.services.save.v1_0_13;
using System;
using System.Collections.Generic;

namespace telvivik.fluffyfall.services.save
{
    /// <summary>
    /// Implementations report either (true, content) or (false, null) through the callback.
    /// </summary>
    public abstract class Migration
    {

        public abstract int MigrationIndex { get; }

        public abstract void LoadAndMigrate(MonoBehaviour agent, Action<bool, Save.Content> onMigrationComlete);
    }

    public class Migration_0_to_1_0_13 : Migration
    {
        /// <summary>
        /// Both migrations use this save name. The saver type decides whether the file is read as
        /// JSON or as binary.
        /// </summary>
        private const string SAVE_NAME = "telvivik.fluffyfall.data.Save+Content";

        /// <summary>
        /// The loader is held in a field while the load, which runs with the given agent,
        /// completes.
        /// </summary>
        private JsonFileSaver<Save.Content> loader;

        public override int MigrationIndex
        {
            get
            {
                return 0;
            }
        }

        public override void LoadAndMigrate(MonoBehaviour agent, Action<bool, Save.Content> onMigrationComplete)
        {
            this.loader = new JsonFileSaver<Save.Content>();
            // The callback is passed straight through because the JSON content already has the
            // current shape.
            loader.Load(agent, SAVE_NAME, onMigrationComplete);
        }
    }

    public class Migration_1_To_1_0_13 : Migration
    {
        private const string SAVE_NAME = "telvivik.fluffyfall.data.Save+Content";

        /// <summary>
        /// Typed to the data namespace's content class, the shape this migration converts from.
        /// </summary>
        private BinaryFileSaver<data.Save.Content> loader;

        public override int MigrationIndex
        {
            get
            {
                return 1;
            }
        }

        public override void LoadAndMigrate(MonoBehaviour agent, Action<bool, Save.Content> onMigrationComlete)
        {
            this.loader = new BinaryFileSaver<data.Save.Content>();
            loader.Load(agent, SAVE_NAME, (bool success, data.Save.Content content_migration_1 )=>
            {
                // Only a successful binary load is converted. A failure goes straight to the
                // (false, null) report.
                if (success)
                {
                    Save.Content c = new Save.Content();

                    c.version = content_migration_1.version;
                    c.userID = content_migration_1.userID;
                    c.currentSkinId = content_migration_1.currentSkinId;

                    // Lists are rebuilt item by item because old and new element types differ even
                    // where their field names match.
                    c.skins = new List<SkinSave>();
                    foreach (var skin_migration_1 in content_migration_1.skins)
                    {
                        SkinSave ss = new SkinSave
                        {
                            skinId = skin_migration_1.skinId,
                            isNew = skin_migration_1.isNew,
                            isOwnedByIAP = skin_migration_1.isOwnedByIAP,
                            isShiny = skin_migration_1.isShiny,
                        };

                        c.skins.Add(ss);
                    }

                    c.rewards = new List<RewardSave>();
                    foreach (var r in content_migration_1.rewards)
                    {
                        RewardSave rs = new RewardSave
                        {
                            iteration = r.iteration,
                            lastDateBinary = r.lastDateBinary,
                            rewardId = r.rewardId
                        };

                        c.rewards.Add(rs);
                    }

                    c.bestScore = content_migration_1.bestScore;
                    c.gold = content_migration_1.gold;
                    c.gatchaTurns = content_migration_1.gatchaTurns;
                    c.totalPlayTime = content_migration_1.totalPlayTime;
                    c.achievementObjectivesSaves = new List<AchievementObjectiveSave>();

                    foreach (var a in content_migration_1.achievementObjectivesSaves)
                    {
                        AchievementObjectiveSave aoSave = new AchievementObjectiveSave
                        {
                            id = a.id,
                            name = a.name,
                            progress = a.progress,
                            steps = new List<StepSave>(),
                        };

                        foreach (var s in a.steps)
                        {
                            aoSave.steps.Add(new StepSave
                            {
                                commited = s.commited,
                                completed = s.completed,
                                id = s.id,
                                name = s.name
                            });
                        }

                        c.achievementObjectivesSaves.Add(aoSave);
                    }

                    c.globalAchievementsObjectivesSave = new GlobalAchievementsObjectiveSave();
                    // Death entries are appended to the list inside the newly created object.
                    c.globalAchievementsObjectivesSave.deaths.AddRange(content_migration_1.globalAchievementsObjectivesSave.deaths);

                    c.mission = new MissionSave
                    {
                        active = content_migration_1.mission.active,
                        complete = content_migration_1.mission.complete,
                        id = content_migration_1.mission.id,
                        lastRewardTime = content_migration_1.mission.lastRewardTime,
                        progress = content_migration_1.mission.progress,
                        rewarded = content_migration_1.mission.rewarded
                    };

                    // The older DateTime becomes the long form from ToBinary, which
                    // DateTime.FromBinary can turn back and which keeps the Kind.
                    c.lastClaimDate = content_migration_1.lastClaimDate.ToBinary();
                    c.lastRewardIndex = content_migration_1.lastRewardIndex;


                    c.rateUpDayPopupDisplayed = content_migration_1.rateUpDayPopupDisplayed;

                    // The callback is optional here. A null callback means the converted content
                    // is dropped.
                    if (onMigrationComlete != null)
                    {
                        onMigrationComlete(true, c);
                    }
                }
                else
                {
                    if (onMigrationComlete != null)
                    {
                        onMigrationComlete(false, null);
                    }
                }

            });
        }
    }
}
