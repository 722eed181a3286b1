/*
 * Three camera-position kinds hold the pose needed to restore an orbit, fly or first-person
 * camera, and each passes its fixed CameraType to the CameraPosition base. Each can be built from
 * values or read back from an XML node. Serialize writes the layout the XML constructor reads: a
 * "Data" element whose children are named after the properties through nameof. Renaming a property
 * therefore renames its element, and existing XML stops loading. The fly and FPS kinds share one
 * layout, a position and a rotation, and differ only in the type they report.
 */
using System.Xml;
using UnityEngine;

namespace FactoryIO.Scripting
{
	public class OrbitCameraPosition : CameraPosition
	{
		public Vector3 CameraPosition { get; protected set; }
		public Vector3 PivotPosition { get; protected set; }

		public OrbitCameraPosition(
			string name, 
			Vector3 cameraPosition, 
			Vector3 pivotPosition) 
			: base(name, CameraType.OrbitCamera)
		{
			CameraPosition = cameraPosition;
			PivotPosition = pivotPosition;
		}

		public OrbitCameraPosition(string name, XmlNode node)
			: base(name, CameraType.OrbitCamera)
		{
			// If node has no "Data" child, SelectSingleNode returns null and the next call throws
			// a NullReferenceException.
			var cameraNode = node.SelectSingleNode("Data");

			CameraPosition = XmlUtils.ReadVector3(cameraNode.SelectSingleNode(nameof(CameraPosition)));
			PivotPosition = XmlUtils.ReadVector3(cameraNode.SelectSingleNode(nameof(PivotPosition)));
		}

		/// <summary>
		/// Writes only the Data element with its two vectors; the name and camera type given to the
		/// base are not written here.
		/// </summary>
		public override void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("Data");
			XmlUtils.WriteVector3Element(writer, nameof(CameraPosition), CameraPosition);
			XmlUtils.WriteVector3Element(writer, nameof(PivotPosition), PivotPosition);
			writer.WriteEndElement();
		}
	}

	public class FlyCameraPosition : CameraPosition
	{
		public Vector3 CameraPosition { get; protected set; }
		public Quaternion CameraRotation { get; protected set; }

		public FlyCameraPosition(
			string name,
			Vector3 cameraPosition,
			Quaternion cameraRotation)
			: base(name, CameraType.FlyCamera)
		{
			CameraPosition = cameraPosition;
			CameraRotation = cameraRotation;
		}

		public FlyCameraPosition(string name, XmlNode node)
			: base(name, CameraType.FlyCamera)
		{
			// Mirrors Serialize below: the position comes from a Vector3 element and the rotation
			// from a Quaternion element, both under "Data".
			var cameraNode = node.SelectSingleNode("Data");

			CameraPosition = XmlUtils.ReadVector3(cameraNode.SelectSingleNode(nameof(CameraPosition)));
			CameraRotation = XmlUtils.ReadQuaternion(cameraNode.SelectSingleNode(nameof(CameraRotation)));
		}

		public override void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("Data");
			XmlUtils.WriteVector3Element(writer, nameof(CameraPosition), CameraPosition);
			XmlUtils.WriteQuaternionElement(writer, nameof(CameraRotation), CameraRotation);
			writer.WriteEndElement();
		}
	}

	public class FPSCameraPosition : CameraPosition
	{
		public Vector3 CameraPosition { get; protected set; }
		public Quaternion CameraRotation { get; protected set; }

		public FPSCameraPosition(
			string name,
			Vector3 cameraPosition,
			Quaternion cameraRotation)
			: base(name, CameraType.FPSCamera)
		{
			CameraPosition = cameraPosition;
			CameraRotation = cameraRotation;
		}

		public FPSCameraPosition(string name, XmlNode node)
			: base(name, CameraType.FPSCamera)
		{
			var cameraNode = node.SelectSingleNode("Data");

			CameraPosition = XmlUtils.ReadVector3(cameraNode.SelectSingleNode(nameof(CameraPosition)));
			CameraRotation = XmlUtils.ReadQuaternion(cameraNode.SelectSingleNode(nameof(CameraRotation)));
		}

		public override void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("Data");
			XmlUtils.WriteVector3Element(writer, nameof(CameraPosition), CameraPosition);
			XmlUtils.WriteQuaternionElement(writer, nameof(CameraRotation), CameraRotation);
			writer.WriteEndElement();
		}
	}
}
