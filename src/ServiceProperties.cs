/*
 * Holds a name, id and value triple that sorts by Id in descending order, with null sorting before
 * any instance.
 */
using System;

internal class ServiceProperties : IComparable<ServiceProperties>
{
	public string Name;
	public int Id;
	public string Value;

	public ServiceProperties(string name, int id, string value)
	{
		Name = name;
		Id = id;
		Value = value;
	}

	public int CompareTo(ServiceProperties sp)
	{
		if (sp == null) return 1;
		if (sp.Id == this.Id) return 0;
		return sp.Id < this.Id ? -1 : 1;
	}
}
