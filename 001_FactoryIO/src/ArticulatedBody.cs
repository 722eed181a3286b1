using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Articulated body stereotype. Because of the chain structure, it contains references to child and parent bodies. 
/// </summary>
public class ArticulatedBody : MonoBehaviour
{
    #region public properties

    /// <summary>
    /// Link index in the articulated body.
    /// </summary>
    public int LinkIndex { get; set; } = -1;

	/// <summary>
	/// Rigidbody of this body.
	/// </summary>
	public BtRigidBody BtRigidbody { get; private set; }

	/// <summary>
	/// Hinge joint to its parent.
	/// </summary>
	public BtHingeConstraint Joint { get; private set; }

	/// <summary>
	/// Parent body.
	/// </summary>
	public ArticulatedBody Parent { get; private set; }

	/// <summary>
	/// List of children.
	/// </summary>
	public List<ArticulatedBody> Children { get; private set; }

    #endregion

    #region unity methods
    private void Awake()
	{
		BtRigidbody = GetComponent<BtRigidBody>();
		Joint 		= GetComponent<BtHingeConstraint>();

		// A hinge's rigidBodyB is taken to be the parent; when no joint is present this body is a
		// root.
		Parent = Joint 
					? Joint.rigidBodyB.GetComponent<ArticulatedBody>() 
					: null;
		// The parent may run Awake after this child, which is why AddChild creates the list when
		// it is still null.
		if (Parent)
			Parent.AddChild(this);

		// Skipped when a child has already made the list, so that child is kept.
		if (Children == null)
			Children = new List<ArticulatedBody>();
	}
	#endregion

	#region public interface

	/// <summary>
	/// Add child articulated bodies.
	/// </summary>
	public void AddChild(ArticulatedBody child)
	{
		if (Children == null) 
			Children = new List<ArticulatedBody>();
		// Repeated calls register a child only once.
		if (Children.Contains(child)) 
			return;

		Children.Add(child);
	}
	#endregion
}
