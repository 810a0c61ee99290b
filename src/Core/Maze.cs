/*
 * Maze builds a grid of tiles and carves it from a seed. A random depth-first walk from (0,0)
 * opens a spanning tree, about a tenth of the still closed inner walls are then opened, and a
 * start on the left column, an end on the right column, one treasure tile and one hint tile are
 * placed. Every choice draws from one Random seeded with seed, so a given size and seed reproduce
 * the same maze on the same runtime. GetNeighbour and GetShortestWay read the open-side flags that
 * Open writes on both tiles.
 */
namespace Core;

internal class Maze
{
    /// <summary>
    /// Free directions are filtered in this order and then indexed by a random number, so changing
    /// the order changes the maze every seed gives.
    /// </summary>
    private static readonly Direction[] directions = { Direction.Left, Direction.Up, Direction.Right, Direction.Down };
    private readonly Tile[,] tiles;
    internal readonly int Width;
    internal readonly int Height;
    internal readonly int Seed;
    internal readonly Tile Start;
    internal readonly Tile End;

    internal Maze(int width, int height, int seed)
    {
        Width = width;
        Height = height;
        Seed = seed;
        tiles = new Tile[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tiles[x, y] = new Tile(x, y);
            }
        }

        // a perfect maze by a random depth-first walk
        var random = new Random(seed);
        var visited = new HashSet<Tile> { tiles[0, 0] };
        var stack = new Stack<Tile>(visited);
        while (stack.Count > 0)
        {
            Tile tile = stack.Peek();
            // These are the in-grid neighbours not yet visited.
            Direction[] free = directions.Where(d => GetNext(tile, d) is Tile next && !visited.Contains(next)).ToArray();
            if (free.Length == 0)
            {
                stack.Pop();
                continue;
            }
            Direction direction = free[random.Next(free.Length)];
            Open(tile, direction);
            stack.Push(GetNext(tile, direction));
            // Marking a tile at push time means no tile is entered twice, which keeps the carved
            // paths a tree.
            visited.Add(stack.Peek());
        }

        // about one closed inner wall in ten opened, so that there is more than one way
        foreach (Tile tile in tiles)
        {
            // Checking only Up and Right considers each inner wall once, from its lower or left
            // tile.
            foreach (Direction direction in new[] { Direction.Up, Direction.Right })
            {
                // Short-circuiting draws a random number only for closed in-grid walls, and
                // changing that would change which walls every seed opens.
                if (GetNext(tile, direction) != null && !tile.Directions.HasFlag(direction) && random.Next(10) == 0)
                {
                    Open(tile, direction);
                }
            }
        }

        Start = tiles[0, random.Next(height)];
        Start.Type = TileType.Start;
        // Start and End are opened toward the outside; GetNeighbour still returns null there
        // because GetNext finds no tile.
        Start.Directions |= Direction.Left;
        End = tiles[width - 1, random.Next(height)];
        End.Type = TileType.End;
        End.Directions |= Direction.Right;
        foreach (TileType type in new[] { TileType.Treasure, TileType.Hint })
        {
            // The plain tiles are recomputed per type, so the hint cannot land on the treasure,
            // the start or the end.
            Tile[] plain = GetTiles().Where(t => t.Type == TileType.Normal).ToArray();
            plain[random.Next(plain.Length)].Type = type;
        }
    }

    internal IEnumerable<Tile> GetTiles() => tiles.Cast<Tile>();

    internal Tile GetTile(int x, int y)
    {
        return x >= 0 && y >= 0 && x < Width && y < Height ? tiles[x, y] : null;
    }

    // The neighbour in that direction when both open toward each other.
    internal Tile GetNeighbour(Tile tile, Direction direction)
    {
        Tile next = GetNext(tile, direction);
        // Both sides must be open toward each other, which Open ensures for carved walls but the
        // outward openings of Start and End lack.
        return tile.Directions.HasFlag(direction) && next != null && next.Directions.HasFlag(GetOpposite(direction)) ? next : null;
    }

    // The tiles after from on the shortest way to End that avoids the given tiles; empty when there is none.
    internal List<Tile> GetShortestWay(Tile from, ICollection<Tile> avoid)
    {
        // previous also serves as the visited set, with from mapped to null to end the walk back.
        var previous = new Dictionary<Tile, Tile> { [from] = null };
        var queue = new Queue<Tile>(previous.Keys);
        while (queue.Count > 0)
        {
            Tile tile = queue.Dequeue();
            // Breadth-first order means the first time End is dequeued it was reached in the
            // fewest steps; when from is End, the result is empty.
            if (tile == End)
            {
                var way = new List<Tile>();
                for (; tile != from; tile = previous[tile])
                {
                    way.Insert(0, tile);
                }
                return way;
            }
            foreach (Direction direction in directions)
            {
                Tile next = GetNeighbour(tile, direction);
                // Only the tiles entered are checked against avoid, so from itself may lie in it,
                // as Game's route head does.
                if (next != null && !previous.ContainsKey(next) && !avoid.Contains(next))
                {
                    previous[next] = tile;
                    queue.Enqueue(next);
                }
            }
        }
        return new List<Tile>();
    }

    internal static Direction GetDirection(Tile from, Tile to)
    {
        Vector2 a = from.GetLocation();
        Vector2 b = to.GetLocation();
        // This assumes the tiles are adjacent or equal; equal locations give Down.
        return b.X > a.X ? Direction.Right : b.X < a.X ? Direction.Left : b.Y > a.Y ? Direction.Up : Direction.Down;
    }

    private static Direction GetOpposite(Direction direction)
    {
        return direction switch
        {
            Direction.Left => Direction.Right,
            Direction.Right => Direction.Left,
            Direction.Up => Direction.Down,
            _ => Direction.Up
        };
    }

    private Tile GetNext(Tile tile, Direction direction)
    {
        Vector2 location = tile.GetLocation();
        int x = direction == Direction.Left ? -1 : direction == Direction.Right ? 1 : 0;
        // y grows upward, so Up is +1.
        int y = direction == Direction.Down ? -1 : direction == Direction.Up ? 1 : 0;
        return GetTile(location.X + x, location.Y + y);
    }

    private void Open(Tile tile, Direction direction)
    {
        tile.Directions |= direction;
        GetNext(tile, direction).Directions |= GetOpposite(direction);
    }
}
