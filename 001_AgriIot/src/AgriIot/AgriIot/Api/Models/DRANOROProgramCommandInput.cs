/*
 * Request body naming a program by id, with its integer program type and command.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROProgramCommandInput
    {
        public string Id { get; set; }
        public int ProgramType { get; set; }
        public int Command { get; set; }
    }
}
