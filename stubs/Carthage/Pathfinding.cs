// Stand-in for the Carthage engine, which is not to be had: A* paths over a world's cells.
using System;
using System.Collections.Generic;
using Carthage.World;
using Microsoft.Xna.Framework;

namespace Carthage.Pathfinding
{
    public class Path
    {
        /// <summary>Waypoints in world X/Z, the goal last.</summary>
        public Vector2[] Nodes;

        public static readonly Path NoValidPath = new Path(new Vector2[0]);

        public Path(Vector2[] nodes)
        {
            Nodes = nodes;
        }

        public int PathLength
        {
            get { return Nodes.Length; }
        }
    }

    public class Pathfinder
    {
        /// <summary>Cells looked at before a search gives up, which keeps a frame short.</summary>
        public int searchLimit = 1024;
        readonly WorldPlanar world;

        public Pathfinder(WorldPlanar world)
        {
            this.world = world;
        }

        Point CellOf(Vector2 position)
        {
            return new Point((int)Math.Floor(position.X / CellLow.cellWidth), (int)Math.Floor(position.Y / CellLow.cellWidth));
        }

        Vector2 Centre(Point cell)
        {
            return (cell.ToVector2() + new Vector2(0.5f)) * CellLow.cellWidth;
        }

        bool Passable(Point cell)
        {
            return world.GetCellHigh(Centre(cell)).Passable;
        }

        /// <summary>
        /// A path through cells whose components are all passable, diagonals only past two
        /// passable sides; NoValidPath when the goal is not reached within the search limit.
        /// </summary>
        public Path FindPath(Vector2 from, Vector2 to)
        {
            Point start = CellOf(from), goal = CellOf(to);
            if (!Passable(goal))
                return Path.NoValidPath;
            Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
            Dictionary<Point, float> cost = new Dictionary<Point, float> { [start] = 0 };
            PriorityQueue<Point, float> open = new PriorityQueue<Point, float>();
            open.Enqueue(start, 0);
            for (int searched = 0; open.Count > 0 && searched < searchLimit; searched++)
            {
                Point cell = open.Dequeue();
                if (cell == goal)
                {
                    List<Vector2> nodes = new List<Vector2> { to };
                    for (Point step = cameFrom.GetValueOrDefault(goal, start); step != start; step = cameFrom[step])
                        nodes.Add(Centre(step));
                    nodes.Reverse();
                    return new Path(nodes.ToArray());
                }
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        Point next = new Point(cell.X + dx, cell.Y + dz);
                        if (next == cell || !Passable(next)
                            || (dx != 0 && dz != 0 && (!Passable(new Point(cell.X + dx, cell.Y)) || !Passable(new Point(cell.X, cell.Y + dz)))))
                            continue;
                        float nextCost = cost[cell] + (dx != 0 && dz != 0 ? 1.4142f : 1);
                        float known;
                        if (cost.TryGetValue(next, out known) && known <= nextCost)
                            continue;
                        cost[next] = nextCost;
                        cameFrom[next] = cell;
                        open.Enqueue(next, nextCost + Vector2.Distance(next.ToVector2(), goal.ToVector2()));
                    }
            }
            return Path.NoValidPath;
        }
    }
}
