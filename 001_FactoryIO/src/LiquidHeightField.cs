/*
 * Simulates a liquid surface as a grid of columns. On each physics tick, while the run context is
 * active and the scene is not paused, ComputeFlows turns pressure differences between each liquid
 * column and its eight neighbours into damped flows. ComputeVolumes then integrates those flows
 * into volume, height and pressure, and the AddFlows event lets subscribers such as TopValve add
 * or remove flow, which waits in each column's QT until the next tick. Once per frame, Update
 * writes column heights into the linked mesh vertices and feeds the ThicknessRenderer texture to
 * the material chosen by CheckQuality.
 */
using System;
using BulletSharp;
using FactoryIO.Scripting;
using UnityEngine;

public class LiquidHeightField : MonoBehaviour
{
    public int countX;
    public int countZ;
    /// <summary>
    /// ComputeVolumes uses these as pressure = H * R * G + E, so R and G scale height into pressure
    /// and E is an offset added to every liquid column.
    /// </summary>
    public double R = 998.2071;
    public double G = 9.81;
    public double L = 1.0;
    /// <summary>
    /// ComputeFlows scales each pressure difference by c1 = dt * C * G / L and multiplies each
    /// previous directional flow by D, so with D below 1 old flows fade once pressures even out.
    /// </summary>
    public double C = 0.0008;
    public double D = 0.995;
    public double E = 101325;
    /// <summary>
    /// columnSize squared is the column area that turns volume into height; meshSize is the cell
    /// width GetLiquidHeight uses to map a position to a column.
    /// </summary>
    public double columnSize = 0.0625;
    public double meshSize = 0.125;

    /// <summary>
    /// Caps each column's volume at maxHeight * area, e.g. 3 * 0.0625² ≈ 0.0117.
    /// </summary>
    public float maxHeight = 3.0f;

    /// <summary>
    /// Mean height over liquid columns, recomputed every tick and read by the valves, the side
    /// aperture and PressureSensor.
    /// </summary>
    public double averageHeight;

    public LiquidColumnData[] columnsData;
    /// <summary>
    /// Divisor for averageHeight; it must equal the number of Liquid columns, as
    /// LiquidMeshBuilder.Create counts them.
    /// </summary>
    public int liquidColumnsCount;

    public delegate void AddFlowsEventHandler(double dt);
    /// <summary>
    /// Raised at the end of each tick, after volumes are updated; whatever handlers add through
    /// AddFlow is consumed by the next tick's ComputeVolumes.
    /// </summary>
    public event AddFlowsEventHandler AddFlows;

    public float vertexThreshold = 0.08f;
    public Mesh liquidMesh;
    public Material lowQualityMaterial;
    public Material highQualityMaterial;

    /// <summary>
    /// Starts at -1 so the first CheckQuality call always assigns a material.
    /// </summary>
    private int _cachedVideoQuality = -1;
    private LiquidColumn[,] _columns;
    private Vector3[] _liquidVertices;
    private ThicknessRenderer _thicknessRenderer;
    private Material _rendererMaterial;
    private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

    private ContextMediator _mediator;
    private Scene _scene;

    private void Start()
    {
        var scripting = GameObject.FindWithTag("Scripting");
        _mediator = scripting.GetComponent<ContextMediator>();
        _scene = scripting.GetComponent<Scene>();
        liquidMesh = GetComponent<MeshFilter>().mesh;
        _liquidVertices = liquidMesh.vertices;
        _rendererMaterial = GetComponent<Renderer>().material;
        // The Columns property may have built the grid before Start runs; reusing it keeps any
        // state already written into it.
        _columns = _columns ?? CreateColumns(columnsData, countX, countZ);

        _thicknessRenderer = Camera.main!.GetComponent<ThicknessRenderer>();
        _thicknessRenderer.Add(transform);
        _thicknessRenderer.enabled = true;

        CheckQuality(QualitySettings.GetQualityLevel());

        // The simulation advances with the physics world's internal steps rather than with frames;
        // OnDestroy removes this handler.
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (_mediator.Current != Contexts.Run) return;
        if (_scene.Paused) return;

        // Order matters: ComputeFlows reads the PT values written by the previous ComputeVolumes,
        // and ComputeVolumes then consumes and clears QT before handlers add new flow.
        var dt = (double)timeStep;
        ComputeFlows(dt);
        ComputeVolumes(dt);
        AddFlows?.Invoke(dt);
    }

    private void Update()
    {
        CheckQuality(QualitySettings.GetQualityLevel());
        UpdateMesh();
        _rendererMaterial.SetTexture(MainTexId, _thicknessRenderer.thicknessRT);
    }

    private void OnDisable()
    {
        if (_thicknessRenderer != null)
        {
            _thicknessRenderer.Remove(transform);
            // Disables the renderer once no liquid surface is registered with it.
            _thicknessRenderer.enabled = _thicknessRenderer.Count > 0;
        }
    }

    private void OnDestroy()
    {
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    private void CheckQuality(int currentVideoQuality)
    {
        if (_cachedVideoQuality == currentVideoQuality) return;

        _cachedVideoQuality = currentVideoQuality;
        // Low quality is chosen at quality level 0 or when the graphics device version string
        // starts with "OpenGL".
        var isLowQuality = (_cachedVideoQuality == 0) || SystemInfo.graphicsDeviceVersion.StartsWith("OpenGL");
        // Also stored in _rendererMaterial so that Update sets the thickness texture on the
        // material actually in use.
        GetComponent<Renderer>().sharedMaterial = _rendererMaterial = isLowQuality ? lowQualityMaterial : highQualityMaterial;
    }

    private static LiquidColumn[,] CreateColumns(LiquidColumnData[] columnsData, int countX, int countZ)
    {
        // Cells missing from columnsData keep default values, so only listed cells can be Liquid.
        var columns = new LiquidColumn[countX, countZ];
        foreach (var data in columnsData)
        {
            columns[data.X, data.Z] = new LiquidColumn
            {
                Liquid = data.Liquid,
                Vertices = data.Vertices,
            };
        }

        return columns;
    }

    private void ComputeFlows(double dt)
    {
        // With dt = 0.02 and the defaults, c1 = 0.02 * 0.0008 * 9.81 / 1 ≈ 0.000157; a height
        // difference of 0.1 gives a pressure difference of about 979, adding about 0.154 to that
        // directional flow.
        var c1 = dt * C * G / L;
        for (var x = 0; x < countX; ++x)
        {
            for (var z = 0; z < countZ; ++z)
            {
                ref var column = ref _columns[x, z];
                if (column.Liquid)
                {
                    // Neighbours are indexed without bounds checks, so every Liquid column must
                    // lie inside the outermost ring of the grid.
                    if (_columns[x - 1, z].Liquid)
                    {
                        // Each Q is this column's outflow toward one neighbour, positive when this
                        // column's pressure is higher: Q0..Q3 face x-1, x+1, z-1, z+1 and Q4..Q7
                        // the diagonals. Each column computes its own outflows, and the
                        // neighbour's opposite Q carries the matching exchange.
                        column.Q0 = D * column.Q0 + c1 * (column.PT - _columns[x - 1, z].PT);
                    }

                    if (_columns[x + 1, z].Liquid)
                    {
                        column.Q1 = D * column.Q1 + c1 * (column.PT - _columns[x + 1, z].PT);
                    }

                    if (_columns[x, z - 1].Liquid)
                    {
                        column.Q2 = D * column.Q2 + c1 * (column.PT - _columns[x, z - 1].PT);
                    }

                    if (_columns[x, z + 1].Liquid)
                    {
                        column.Q3 = D * column.Q3 + c1 * (column.PT - _columns[x, z + 1].PT);
                    }

                    if (_columns[x - 1, z - 1].Liquid)
                    {
                        column.Q4 = D * column.Q4 + c1 * (column.PT - _columns[x - 1, z - 1].PT);
                    }

                    if (_columns[x - 1, z + 1].Liquid)
                    {
                        column.Q5 = D * column.Q5 + c1 * (column.PT - _columns[x - 1, z + 1].PT);
                    }

                    if (_columns[x + 1, z - 1].Liquid)
                    {
                        column.Q6 = D * column.Q6 + c1 * (column.PT - _columns[x + 1, z - 1].PT);
                    }

                    if (_columns[x + 1, z + 1].Liquid)
                    {
                        column.Q7 = D * column.Q7 + c1 * (column.PT - _columns[x + 1, z + 1].PT);
                    }

                    // QT may already hold flow added by AddFlows handlers on the previous tick;
                    // the outflows are subtracted from it and the total is clamped to ±0.5.
                    column.QT += -(column.Q0 + column.Q1 + column.Q2 + column.Q3 + column.Q4 + column.Q5 + column.Q6 + column.Q7);
                    column.QT = Math.Max(-0.5, Math.Min(0.5, column.QT));
                }
            }
        }
    }

    private void ComputeVolumes(double dt)
    {
        var columnArea = columnSize * columnSize;
        double totalHeight = 0;
        for (var x = 0; x < countX; ++x)
        {
            for (var z = 0; z < countZ; ++z)
            {
                ref var column = ref _columns[x, z];
                if (column.Liquid)
                {
                    // Volume is clamped to the range from 0 to maxHeight * area, then height and
                    // pressure are derived from it and QT is cleared for the next tick.
                    column.V += column.QT * dt;
                    column.V = Math.Max(0, Math.Min(maxHeight * columnArea, column.V));
                    column.H = column.V / columnArea;
                    column.PT = column.H * R * G + E;
                    column.QT = 0;

                    totalHeight += column.H;
                }
            }
        }

        // Mean over liquid columns; averages below 0.001 snap to 0.
        averageHeight = totalHeight / liquidColumnsCount;
        if (averageHeight < 0.001)
        {
            averageHeight = 0;
        }
    }

    private void UpdateMesh()
    {
        for (var x = 0; x < countX; ++x)
        {
            for (var z = 0; z < countZ; ++z)
            {
                ref var column = ref _columns[x, z];
                if (column.Liquid)
                {
                    for (var p = 0; p < column.Vertices.Length; p++)
                    {
                        // The 0.01 floor keeps the surface from collapsing onto the base; a vertex
                        // linked to several columns takes the height of the last one in loop
                        // order.
                        _liquidVertices[column.Vertices[p]].y = (float)Math.Max(0.01, column.H);
                    }
                }
            }
        }

        liquidMesh.vertices = _liquidVertices;
        liquidMesh.RecalculateNormals();
        liquidMesh.RecalculateBounds();
    }

    #region Utilities

    /// <summary>
    /// Zeroes every column's state and the average, then resets the TopValve and BottomValve
    /// components, which must sit on the same GameObject.
    /// </summary>
    public void Reset()
    {
        for (var x = 0; x < countX; x++)
        {
            for (var z = 0; z < countZ; z++)
            {
                _columns[x, z].H = 0;
                _columns[x, z].V = 0;
                _columns[x, z].PT = 0;
                _columns[x, z].QT = 0;

                _columns[x, z].Q0 = 0;
                _columns[x, z].Q1 = 0;
                _columns[x, z].Q2 = 0;
                _columns[x, z].Q3 = 0;
                _columns[x, z].Q4 = 0;
                _columns[x, z].Q5 = 0;
                _columns[x, z].Q6 = 0;
                _columns[x, z].Q7 = 0;
            }
        }

        GetComponent<TopValve>().Reset();
        GetComponent<BottomValve>().Reset();

        averageHeight = 0;
    }

    /// <summary>
    /// Positive values fill and negative values drain; the flow is added to QT and applied in the
    /// next ComputeVolumes.
    /// </summary>
    public void AddFlow(int fx, int fz, double massFlow)
    {
        _columns[fx, fz].QT += massFlow;
    }

    public float GetLiquidHeight(Vector3 position)
    {
        var localPosition = transform.InverseTransformPoint(position);
        // Positions are mapped into local space and truncated to a cell, e.g. local x 0.3 / 0.125
        // = 2.4 gives column 2; negative or out-of-range results are clamped to the grid edge.
        var px = (int)(localPosition.x / (float)meshSize);
        var pz = (int)(localPosition.z / (float)meshSize);
        px = Mathf.Clamp(px, 0, _columns.GetLength(0) - 1);
        pz = Mathf.Clamp(pz, 0, _columns.GetLength(1) - 1);
        return (float)_columns[px, pz].H;
    }

    /// <summary>
    /// Builds the grid lazily so other components can read columns before Start.
    /// </summary>
    public LiquidColumn[,] Columns => _columns ?? (_columns = CreateColumns(columnsData, countX, countZ));

    #endregion
}
