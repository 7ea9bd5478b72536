using System.Collections.Generic;

namespace Torrovio.Authentication.Configurations.Models
{
    /// <summary>
    /// Body of a Robot Manager certificate token request for an unattended robot.
    /// </summary>
    public class UnattendedRobotRequestModel
    {
        public string RegistrationOperatorId { get; set; }

        public string OperatorId { get; set; }
    }

    /// <summary>
    /// Body of a Robot Manager certificate token request for an attended robot, with its user's details.
    /// </summary>
    public class AttendedRobotRequestModel
    {
        public string OperatorId { get; set; }

        public string FullName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Position { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public List<string> Groups { get; set; }
    }
}
