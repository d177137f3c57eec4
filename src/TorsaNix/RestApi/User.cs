using System.Collections.Generic;
using Newtonsoft.Json;
using TorsaNix.Utils;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// A backend account. Search results carry only the id and login; Email and Validated are
	/// null there.
	/// </summary>
	public class User
	{
		[JsonConstructor]
		private User(int userId, string loginName, string email, bool? validated)
		{
			UserId = userId;
			LoginName = loginName;
			Email = email;
			Validated = validated;
		}

		public int UserId { get; private set; }
		public string LoginName { get; private set; }
		public string Email { get; private set; }

		/// <summary>
		/// Whether the account's email address has been confirmed; null when not known.
		/// </summary>
		public bool? Validated { get; private set; }

		public override string ToString()
		{
			return "User " + UserId + " " + LoginName + " <" + Email + ">" + (Validated == true ? " (validated)" : string.Empty);
		}

		public class Builder : Builder<User>
		{
			private int? _userId;
			private string _loginName;
			private string _email;
			private bool? _validated;

			public Builder UserId(int userId)
			{
				_userId = userId;
				return this;
			}

			public Builder LoginName(string loginName)
			{
				_loginName = loginName;
				return this;
			}

			public Builder Email(string email)
			{
				_email = email;
				return this;
			}

			public Builder Validated(bool validated)
			{
				_validated = validated;
				return this;
			}

			/// <summary>
			/// A complete user has an id and a login; an email, when given, must be well formed.
			/// </summary>
			protected override void Check(bool checkRequired, List<BuilderErrors> errors)
			{
				if (_userId.HasValue && _userId.Value <= 0)
				{
					errors.Add(new BuilderErrors("UserId", "must be above zero"));
				}
				else if (checkRequired && !_userId.HasValue)
				{
					errors.Add(new BuilderErrors("UserId", "is required"));
				}

				if (checkRequired && string.IsNullOrEmpty(_loginName))
				{
					errors.Add(new BuilderErrors("LoginName", "is required"));
				}

				if (!string.IsNullOrEmpty(_email) && !EmailFormatValidator.IsValidEmail(_email))
				{
					errors.Add(new BuilderErrors("Email", "is not a valid email address"));
				}
			}

			protected override User Make()
			{
				return new User(_userId ?? 0, _loginName, _email, _validated);
			}
		}
	}
}
