/*
 * Class attribute that records an object id; an id without a value throws ArgumentNullException.
 */
using System;

namespace Optimum.Library {
	[AttributeUsage(AttributeTargets.Class)]
	class PermissionAttribute : Attribute {
		public PermissionAttribute(string objectId) {
			if (!objectId.HasValue())
				throw new ArgumentNullException("objectId");
			ObjectId = objectId;
		}

		public string ObjectId { get; private set; }
	}
}
