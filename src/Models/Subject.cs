/*
 * Abstract base for subjects; its JSON goes through SubjectConverter, and each subclass fixes the
 * type value.
 */
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Models;

[JsonConverter(typeof(Converters.SubjectConverter))]
public abstract class Subject
{
    public abstract string type { get; }
}
