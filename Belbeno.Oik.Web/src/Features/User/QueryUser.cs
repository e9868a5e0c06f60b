/*
 * Answers the signed-in user's info: the handler asks IUserService for the current user's info and
 * copies it field by field into the response. The permission flags are cast to their raw ulong
 * bits, so the client gets one number under the key "p".
 */
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.User;

/// <summary>
/// The signed-in user: id, group, name, category and the permission bits.
/// </summary>
public class QueryUser
{
	public class Request : IRequest<Response>
	{
	}

	public class Response
	{
		[JsonProperty("isLoggedIn")]
		public bool IsLoggedIn { get; init; }
		[JsonProperty("id")]
		public int Id { get; init; }
		[JsonProperty("groupId")]
		public int GroupId { get; init; }
		[JsonProperty("n")]
		public string Name { get; init; }
		[JsonProperty("cat")]
		public string Category { get; init; }
		[JsonProperty("p")]
		public ulong Permissions { get; init; }
	}

	public class Handler : IRequestHandler<Request, Response>
	{
		private readonly IUserService _userService;

		public Handler(IUserService userService)
		{
			_userService = userService;
		}

		public Task<Response> Handle(Request request, CancellationToken cancellationToken)
		{
			// Through UserService this looks the session up with requireConnection false, so a
			// session whose TM link is down still answers; a request without a live session throws
			// TokenException.
			var user = _userService.GetCurrentUserInfo();
			return Task.FromResult(new Response
			{
				IsLoggedIn = user.IsLoggedIn,
				Id = user.Id,
				GroupId = user.GroupId,
				Name = user.Name,
				Category = user.Category,
				Permissions = (ulong)user.Permissions
			});
		}
	}
}
