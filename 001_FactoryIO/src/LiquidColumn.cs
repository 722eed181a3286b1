/// <summary>
/// One column of the liquid height field while it runs: whether it holds liquid, the mesh vertices it raises, the
/// flows to its eight neighbours (Q0..Q7), the net flow of the step (QT), its volume, height and pressure.
/// </summary>
public struct LiquidColumn
{
    public bool Liquid;
    public int[] Vertices;

    public double Q0;
    public double Q1;
    public double Q2;
    public double Q3;
    public double Q4;
    public double Q5;
    public double Q6;
    public double Q7;
    public double QT;

    public double V;
    public double H;
    public double PT;
}
