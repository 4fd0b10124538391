using System.Numerics;

namespace SpacePewPew.Collision;

/// <summary>
/// A convex polygon used by the separating axis test in <see cref="CollisionSystem"/>.
/// </summary>
public class CollisionPolygon
{
    // The vertices of the polygon, in order.
    private readonly List<Vector2> _vertices = [];
    // The edges of the polygon with their unit normals, rebuilt by UpdateEdges.
    private readonly List<(Vector2 edge, Vector2 normal)> _edges = [];

    /// <summary>
    /// Property to return the vertices of the polygon.
    /// </summary>
    public IReadOnlyList<Vector2> Vertices => _vertices;

    /// <summary>
    /// Property to return each edge (from vertex i to vertex i + 1) with its unit normal.
    /// </summary>
    public IReadOnlyList<(Vector2 edge, Vector2 normal)> Edges => _edges;

    /// <summary>
    /// Function to add a vertex to the polygon.
    /// </summary>
    /// <param name="vertex">The vertex to add.</param>
    public void AddVertex(Vector2 vertex) => _vertices.Add(vertex);

    /// <summary>
    /// Function to remove every vertex and edge.
    /// </summary>
    public void Clear()
    {
        _vertices.Clear();
        _edges.Clear();
    }

    /// <summary>
    /// Function to rebuild the edges and normals from the vertices.
    /// </summary>
    public void UpdateEdges()
    {
        _edges.Clear();

        for (int i = 0; i < _vertices.Count; ++i)
        {
            Vector2 edge = _vertices[(i + 1) % _vertices.Count] - _vertices[i];
            _edges.Add((edge, Vector2.Normalize(new Vector2(-edge.Y, edge.X))));
        }
    }
}
