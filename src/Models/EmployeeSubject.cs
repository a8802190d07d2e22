/*
 * Subject variant with fixed type "employee", holding only a first name and a surname.
 */
namespace Brateria.OpenTunnel.Models;

public class EmployeeSubject : Subject
{
    public override string type => "employee";
    public string? employee_first_name { get; set; }
    public string? employee_surname { get; set; }
}
