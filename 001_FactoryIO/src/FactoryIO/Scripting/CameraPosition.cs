/*
 * Abstract saved camera view with a name and camera type; Deserialize reads the Name and Type
 * attributes and passes the node to the matching subclass constructor.
 */
using System.Xml;

namespace FactoryIO.Scripting
{
	public abstract class CameraPosition
	{
		public string Name { get; set; }

		public CameraType Type { get; protected set; }

		public CameraPosition(string name, CameraType type)
		{
			Name = name;
			Type = type;
		}

		public static CameraPosition Deserialize(XmlNode node)
		{
			string name = node.Attributes["Name"].Value;
			// Enum.Parse throws on Type text that names no CameraType member; a defined member
			// with no case below returns null.
			CameraType cameraType = (CameraType)System.Enum.Parse(typeof(CameraType), node.Attributes["Type"].Value);

			switch (cameraType)
			{
				case CameraType.OrbitCamera:
					return new OrbitCameraPosition(name, node);

				case CameraType.FlyCamera:
					return new FlyCameraPosition(name, node);

				case CameraType.FPSCamera:
					return new FPSCameraPosition(name, node);

				default:
					return null;
			}
		}

		public abstract void Serialize(XmlWriter writer);
	}
}
