/*
 * Plain data holders for update, resource-link, manual-link and learning-resource information;
 * they carry no logic and every property is publicly settable.
 */
using System;

namespace FactoryIO.Scripting
{
	public class UpdateInfo
	{
		public Version Version { get; set; }
		public string Description { get; set; }
		public Uri InstallerUri { get; set; }
		public Uri ReleaseNotesUri { get; set; }
	}
	public class ResourceLink
	{
		public ResourceType Type { get; set; }
		public Uri ResourceUri { get; set; }
	}
	public class ManualLink
	{
		/// <summary>
		/// Type here is a free string, unlike the ResourceType used by ResourceLink.
		/// </summary>
		public string Type { get; set; }
		public Uri Uri { get; set; }
	}
	public class LearnResourceInfo
	{
		public LearnResourceType Type { get; set; }
		public string Title { get; set; }
		public string Content { get; set; }
		public string Popup { get; set; }
		public Uri Uri { get; set; }
		public Uri ImageUri { get; set; }
		public Guid Guid { get; set; }
	}
}
