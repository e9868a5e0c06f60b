using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Web.Shared.Models;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.User;

/// <summary>
/// Signs a user in: logs in to the TM server as that user, keeps the session and answers its token.
/// With anonymous access on, the session logs in as the web's own task whatever the user gave.
/// </summary>
public class CommandLogin
{
	public class Request : IRequest<Response>
	{
		[JsonProperty("username")]
		public string Username { get; init; }
		[JsonProperty("password")]
		public string Password { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator(SecurityConfig securityConfig)
		{
			RuleFor(q => q.Username).NotEmpty().When(_ => !securityConfig.AllowAnonymous);
		}
	}

	public class Response
	{
		[JsonProperty("token")]
		public string Token { get; init; }
	}

	/// <summary>The server refused the user; the message is the server's reason.</summary>
	public class ResponseException : Exception
	{
		public ResponseException(string message) : base(message)
		{
		}
	}

	public class Handler : IRequestHandler<Request, Response>
	{
		private readonly UserSessions _sessions;
		private readonly TokenIssuer _tokenIssuer;
		private readonly SecurityConfig _securityConfig;

		public Handler(UserSessions sessions, TokenIssuer tokenIssuer, SecurityConfig securityConfig)
		{
			_sessions = sessions;
			_tokenIssuer = tokenIssuer;
			_securityConfig = securityConfig;
		}

		public Task<Response> Handle(Request request, CancellationToken cancellationToken)
		{
			var (infrastructure, error) = _sessions.SignIn(request.Username, request.Password, _securityConfig.AllowAnonymous);
			if (infrastructure == null)
				throw new ResponseException(error);
			return Task.FromResult(new Response { Token = _tokenIssuer.Issue(infrastructure) });
		}
	}
}
