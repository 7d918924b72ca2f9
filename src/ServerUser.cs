/*
 * User entity that is both mapped to the user table and marked as a data contract, so the same
 * object is persisted and sent. Copying goes through SetData, which both the copy constructor and
 * Clone use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using IDEA.CommonModels;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    [Table("user")]
    [DataContract]
    public class ServerUser : ITEUser
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [Required]
        [StringLength(64)]
        [DataMember]
        public string Name { get; set; }

        [Required]
        [DataMember]
        public WorkerUserLevel AccessLevel { get; set; }

        [Required]
        [DataMember]
        public string Password { set; get; }

        public ServerUser()
        {
        }

        /// <summary>
        /// Stores the values as given, with Id -1 when no index is passed; name and password are
        /// not checked.
        /// </summary>
        public ServerUser(string name, string password, WorkerUserLevel accessLevel, int newUserIdx = -1): this()
        {
            Id = newUserIdx;
            AccessLevel = accessLevel;
            Name = name;
            Password = password;
        }

        public ServerUser(ITEUser basedOn)
        {
            this.SetData(basedOn);
        }

        /// <summary>
        /// Overwrites all four fields from the source, including Id; basedOn must not be null,
        /// since it is read without a check.
        /// </summary>
        public void SetData(ITEUser basedOn)
        {
            this.Id = basedOn.Id;
            this.AccessLevel = basedOn.AccessLevel;
            this.Name = basedOn.Name;
            this.Password = basedOn.Password;
        }

        public object Clone()
        {
            return new ServerUser(this);
        }

        /// <summary>
        /// Compares access level, name and password with ordinal, case-sensitive equality and
        /// ignores Id, so two records with different Ids can still be equal.
        /// </summary>
        public bool Equals(ITEUser other)
        {
            return this.AccessLevel.Equals(other.AccessLevel)
                && string.Equals(this.Name, other.Name)
                && string.Equals(this.Password, other.Password);
        }
    }
}
