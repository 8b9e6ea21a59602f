/*
 * Steers a soldier along a queue of 2D waypoints whose X and Y become world X and Z. Each
 * ProcessTask call aims the soldier's velocity at the front waypoint at speed 5, drops that
 * waypoint on arrival, and marks the task finished once the queue is empty.
 */
using System;
using System.Collections.Generic;
using Carthage.Utils.Enums;
using Microsoft.Xna.Framework;

using NapalmMorning.World.Entities;

namespace NapalmMorning.AI.Tasks
{
    public class TaskMove : Task
    {

        public Soldier soldier { get; protected set; }
        public Queue<Vector2> path { get; protected set; }

        public TaskMove(Vector2[] pathIn, Soldier input)
        {
            this.path = new Queue<Vector2>(pathIn);
            this.soldier = input;
        }

        public override Task Clone()
        {
            return new TaskMove(this.path.ToArray(), this.soldier);
        }

        public override void StartTask()
        {
            state = taskState.inProgress;
        }

        public override void ProcessTask()
        {
            if (this.path.Count > 0)
            {
                Vector2 nextCell = this.path.Peek();
                // Using the soldier's own Y zeroes the vertical gap, so terrain height never stops
                // a waypoint from counting as reached.
                Vector3 posDiff = new Vector3(nextCell.X, this.soldier.position.Y,nextCell.Y) - this.soldier.position;
                // Squared length against 1.0 means arrival within one unit; velocity is zeroed for
                // that step before the next waypoint is aimed at.
                if (posDiff.LengthSquared() <= 1.0)
                {
                    this.soldier.velocity = new Vector3(0.0f, 0.0f, 0.0f);
                    this.path.Dequeue();
                }
                else
                {
                    this.soldier.velocity = Vector3.Normalize(posDiff) * 5.0f;
                }
            }
            else
            {
                this.state = taskState.finished;
            }
        }
    }
}
