/*
 * Holds a record's id, display name and optional colour; instances come only through Create, and
 * == and != compare ids alone.
 */
using System;

namespace Optimum.Library {
	class IdValue {
		IdValue() {
		}

		public int Id { get; private set; }
		public string Name { get; private set; }
		public int? Color { get; private set; }

		public static IdValue Create(int? id, string name, bool allowBlankName = false) {
			return Create(id, name, null, allowBlankName);
		}

		public static IdValue Create(int? id, string name, int? color, bool allowBlankName = false) {
			// Id and name must be both present or both absent, and with allowBlankName an empty
			// name counts as present. No id returns null, so Create(null, null) is null while
			// Create(null, x) throws.
			if (id.HasValue ^ (allowBlankName ? name != null : name.HasValue()))
				throw new ArgumentException("id.HasValue ^ name.HasValue()");
			if (!id.HasValue && color.HasValue)
				throw new ArgumentException("!id.HasValue && color.HasValue");
			if (id.HasValue) {
				return new IdValue {
					Id = id.Value,
					Name = name,
					Color = color
				};
			}
			else
				return null;
		}

		/// <summary>
		/// Two nulls are equal; otherwise only Id counts, so Create(5, A) == Create(5, B) is true.
		/// </summary>
		public static bool operator ==(IdValue a1, IdValue a2) {
			if ((object)a1 != null && (object)a2 != null)
				return a1.Id == a2.Id;
			else if ((object)a1 == null && (object)a2 == null)
				return true;
			else
				return false;
		}

		public static bool operator !=(IdValue a1, IdValue a2) {
			if ((object)a1 != null && (object)a2 != null)
				return a1.Id != a2.Id;
			else if ((object)a1 == null && (object)a2 == null)
				return false;
			else
				return true;
		}
	}
}
