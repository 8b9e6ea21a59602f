/*
 * Drives an enemy soldier's attack on one target. Each processing step shoots if the target is
 * within 48 units. Otherwise it paths to a randomised point near the target and replaces the
 * soldier's job queue with a move job followed by a fresh attack task.
 */
using System;
using Carthage;
using Carthage.Pathfinding;
using NapalmMorning.World.Entities;
using Carthage.World;
using Microsoft.Xna.Framework;

namespace NapalmMorning.AI.Tasks
{
    public class TaskEnemyAttack : Task
    {
        EnemySoldier soldier { get; set; }
        WorldObject target { get; set; }
        /// <summary>
        /// One shared generator serves every instance to jitter chase destinations.
        /// </summary>
        public static System.Random rand = new Random();

        public TaskEnemyAttack(EnemySoldier Soldier, WorldObject Target)
        {
            this.soldier = Soldier;
            this.target = Target;
        }

        public override void StartTask()
        {
            state = Task.taskState.inProgress;
        }

        public override void ProcessTask()
        {
            // A dead target finishes the task, with no more shooting or pathing.
            if (target is Soldier && (target as Soldier).Health < 0)
            {
                state = Task.taskState.finished;
                return;
            }

            Vector3 targetPos = Vector3.Zero;

            // A cell component is located by its absolute position rather than by its plain
            // position.
            if (target is CellComponent)
            {
                targetPos = (target as CellComponent).absPosition;
            }
            else
            {
                targetPos = target.position;
            }

            if((targetPos - soldier.position).Length() < 48.0f)
            {
                soldier.Shoot(Vector3.Normalize(targetPos - soldier.position));
            }
            else
            {
                // Next(-8, 8) yields -8 to 7, so X and Z each shift by up to eight units while Y
                // stays unchanged.
                Vector3 pos = targetPos 
                    + new Vector3(rand.Next(-8, 8), 0, rand.Next(-8, 8));
                Path p = soldier.world.pathfinder.FindPath(
                    new Vector2(soldier.position.X, soldier.position.Z),
                    new Vector2(pos.X, pos.Z)
                );
                // Clearing first discards queued jobs, so the new chase job runs next.
                soldier.Jobs.Clear();
                soldier.Jobs.Enqueue(new Job(
                    new TaskEnemyMove(p.Nodes, soldier),
                    new TaskEnemyAttack(soldier, target)
                ));
            }
        }

        /// <summary>
        /// The copy shares the same soldier and target references.
        /// </summary>
        public override Task Clone()
        {
            return new TaskEnemyAttack(soldier, target);
        }
    }
}
