/*
 * Tries save migrations one after another until one succeeds. The Migrations property builds a new
 * stack on each read. Because a stack is last-in first-out, the binary migration is tried before
 * the JSON one. MigrateRecursive pops one migration and, if it fails, calls itself from the load
 * callback with the rest of the stack. When the stack runs out, it reports (false, null).
 */
using quarefen.core;
using System;
using System.Collections;
using System.Collections.Generic;

using quarefen.tools.editortools;
using telvivik.fluffyfall.services.save.v1_0_13;
using UnityEngine;

namespace telvivik.fluffyfall.services.save
{
    public class MigrationService
    : Service<MigrationServiceData>
    {
        /// <summary>
        /// Push order sets try order in reverse: the last one pushed is tried first.
        /// </summary>
        private Stack<Migration> Migrations
        {
            get
            {
                Stack<Migration> migrations = new Stack<Migration>();

                migrations.Push(new Migration_0_to_1_0_13());

                migrations.Push(new Migration_1_To_1_0_13());


                return migrations;
            }
        }


        protected override void DoInit() { }

        public void Migrate(Action<bool, Save.Content> onMigrationComplete)
        {
            
            MigrateRecursive(Migrations, onMigrationComplete);
        }

        private void MigrateRecursive(Stack<Migration> migrations, Action<bool, Save.Content> onMigrationComplete)
        {
            if (migrations.Count == 0)
            {
                Kilogger.Info("MIGRATION SERVICE :: NONE OF THE MIGRATIONS WORKED");
                // Reached once every migration has failed, or at once when the stack is empty.
                onMigrationComplete(false, null);
                return;
            }

            Migration migration = migrations.Pop();
            Kilogger.Info(String.Format("MIGRATION SERVICE :: TRYING MIGRATION {0}", migration.MigrationIndex));
            migration.LoadAndMigrate(agent, (bool success, Save.Content content )=>
            {
                if (success)
                {
                    Kilogger.Info(String.Format("MIGRATION SERVICE :: MIGRATION {0} WORKED", migration.MigrationIndex));

                    if (onMigrationComplete != null)
                    {
                        onMigrationComplete(success, content);
                    }
                }
                else
                {
                    Kilogger.Info(String.Format("MIGRATION SERVICE :: MIGRATION {0} FAILED", migration.MigrationIndex));
                    // The same stack instance is passed on, so each migration is tried at most
                    // once per Migrate call.
                    MigrateRecursive(migrations, onMigrationComplete);
                }
                
            });
        }
    }
}
