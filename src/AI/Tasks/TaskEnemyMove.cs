/*
 * Walks an enemy soldier through a queue of ground-plane waypoints. Each tick it sets the
 * soldier's velocity toward the front point and dequeues that point once it is reached. The task
 * finishes when the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NapalmMorning.World.Entities;

namespace NapalmMorning.AI.Tasks
{
    public class TaskEnemyMove : Task
    {
        public TaskEnemyMove(Vector2[] pathIn, EnemySoldier input)
        {
            this.path = new Queue<Vector2>(pathIn);
            soldier = input;
        }

        public EnemySoldier soldier { get; protected set; }
        public Queue<Vector2> path { get; protected set; }

        public override Task Clone()
        {
            // The clone gets its own copy of the remaining waypoints but shares the same soldier.
            return new TaskEnemyMove(path.ToArray(), soldier);
        }

        public override void StartTask()
        {
            state = taskState.inProgress;
        }

        public override void ProcessTask()
        {
            // Move to the next point in the queue.
            if (path.Count > 0)
            {
                // Make the soldier walk between the vectors...
                Vector2 target2d = path.Peek();
                // Waypoint X and Y map to world X and Z. The soldier's own height is kept, so the
                // walk vector stays horizontal.
                Vector3 target = new Vector3(target2d.X, soldier.position.Y, target2d.Y);
                Vector3 walkVector = target - soldier.position;

                // Comparing squared length avoids a square root; arrival means being within 1 unit
                // of the point.
                if (walkVector.LengthSquared() <= 1f)
                {
                    // We've arrived.
                    soldier.velocity = new Vector3(0, 0, 0);
                    path.Dequeue();
                }
                else
                {
                    // Normalizing gives a fixed speed of 5 at any distance; a target 10 units away
                    // still gives a velocity of length 5.
                    soldier.velocity = (Vector3.Normalize(walkVector) * 5f);
                }
            }
            else
            {
                state = taskState.finished;
            }
        }
    }
}
