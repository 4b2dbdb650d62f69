/*
 * Base class for saved state. Clone creates a new object of the same runtime type through its
 * parameterless constructor and fills it with CopyFrom. CopyFrom round-trips through Serialize and
 * Deserialize, so a copy holds only what DMSerialization writes.
 */
using System;
using System.Collections;
using UnityEngine;

public class Persistence {

    public virtual void Reset(PersistenceDefaults defaults) {
    }

    public virtual Persistence Clone() {
        var clone = (Persistence) Activator.CreateInstance(GetType());
        clone.CopyFrom(this);
        return clone;
    }

    public virtual void CopyFrom(Persistence source) {
        Deserialize(source.Serialize());
    }

    public virtual Hashtable Serialize() {
        return DMSerialization.SerializeObject(this);
    }

    public virtual bool Deserialize(Hashtable source) {
        return DMSerialization.DeserializeObject(this, source);
    }

}
