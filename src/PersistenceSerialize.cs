using System;

/// <summary>
/// Helps automatically (de)serialize Persistence values.
/// </summary>
public class PersistenceSerialize : Attribute {
}
