/*
 * Drives one soldier's attack on one world object, one step per ProcessTask call. The task
 * finishes once the target's health is below zero or its cell is fully destroyed. Within 48 units
 * the soldier shoots at the target along a unit direction vector. Farther away it paths to a
 * random point near the target. When a path is found, it replaces the soldier's job queue with a
 * move along that path, followed by a fresh attack on the same target.
 */
using System;
using Carthage.World;
using NapalmMorning.World.Entities;
using Carthage.Pathfinding;
using Microsoft.Xna.Framework;
using NapalmMorning.World.CellComponents;

namespace NapalmMorning.AI.Tasks
{
    public class TaskAttack : Task
    {
        /// <summary>
        /// One static generator serves every attack task for the random scatter below.
        /// </summary>
        public static Random rand = new Random();
	
        private Soldier soldier { get; set; }
        private WorldObject target { get; set; }

        public TaskAttack(Soldier Soldier, WorldObject Target)
        {
            soldier = Soldier;
            target = Target;
        }

        public override void StartTask()
        {
            state = taskState.inProgress;
        }

        public override void ProcessTask()
        {
            // A dead or destroyed target finishes the task, with no more aiming or pathing.
            if (this.target is Soldier && ((Soldier)this.target).Health < 0) this.state = taskState.finished;
            if (this.target is EnemySoldier && ((EnemySoldier)this.target).Health < 0) this.state = taskState.finished;
            if (this.target is Commissar && ((Commissar)this.target).Health < 0) this.state = taskState.finished;
            if (this.target is CellComponentDestructible && ((CellComponentDestructible)this.target).cell.Destruction == 1f) this.state = taskState.finished;
            if (this.state == taskState.finished) return;

            Vector3 targetPosition = Vector3.Zero;
            // Cell components give their world position through absPosition; other objects use
            // position.
            if (this.target is CellComponent)
            {
                targetPosition = ((CellComponent)target).absPosition;
            }
            else
            {
                targetPosition = target.position;
            }

            if ((targetPosition - soldier.position).Length() < 48f)
            {
                soldier.Shoot(Vector3.Normalize(targetPosition - soldier.position));
            }
            else
            {
                // Next's upper bound is exclusive, so X and Z each shift by -48 to 47 and Y is
                // unchanged; nearby attackers thereby head to different spots.
                targetPosition = targetPosition + new Vector3(rand.Next(-48, 48), 0, rand.Next(-48, 48));
                Path path = this.soldier.world.pathfinder.FindPath(new Vector2(this.soldier.position.X, this.soldier.position.Z)
                    , new Vector2(targetPosition.X, targetPosition.Z));

                // With no path the queue is left as it is and the task stays in progress, so the
                // next call retries with a new random offset.
                if (path.PathLength > 0)
                {
                    // All queued jobs are discarded before the move-then-attack job is queued.
                    soldier.Jobs.Clear();
                    soldier.Jobs.Enqueue(new Job(new TaskMove(path.Nodes, soldier), new TaskAttack(soldier, target)));
                }
            }
        }

        public override Task Clone()
        {
            return new TaskAttack(soldier, target);
        }
    }
}
