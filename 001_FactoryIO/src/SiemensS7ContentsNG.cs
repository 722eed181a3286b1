/*
 * Passes the S7 proxy up the Awake chain and gives S7 numeric sockets a data type that follows
 * use_words: Int in word mode for both Int and Float points, otherwise DInt or Real.
 */
using UnityEngine;
using FactoryIO.Scripting;

public abstract class SiemensS7ContentsNG : SiemensContentsNG
{
    protected SiemensS7Proxy siemensS7Proxy;

    protected override void Awake()
    {
        siemensProxy = siemensS7Proxy;
        base.Awake();
    }

    public override string GetDataTypeFor(PointIO point)
    {
        switch(point.Type) {
            case (PointIO.DataType.Bit):
                return "Bool";
            // We use Int if 16 bits representation is active
            // DInt otherwise.
            case (PointIO.DataType.Int):
                return (siemensS7Proxy.use_words) ? "Int" : "DInt";
            case (PointIO.DataType.Float):
                return (siemensS7Proxy.use_words) ? "Int" : "Real";
            default:
                return "Other";
        }
    }
}
