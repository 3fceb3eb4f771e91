#!/usr/bin/env bash
# Builds the web part and serves the example site on 127.0.0.1: nginx on the port given (default 8080),
# Mono's FastCGI server on the next one. Ctrl-C stops both.
set -e
port=${1:-8080}
site=$(cd "$(dirname "$0")" && pwd)
dotnet build "$site/../src/RalleRix.csproj" -o "$site/bin"
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
user $(id -un);
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
	include /etc/nginx/mime.types;
	access_log off;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	proxy_temp_path $run/proxy;
	uwsgi_temp_path $run/uwsgi;
	scgi_temp_path $run/scgi;
	server {
		listen 127.0.0.1:$port;
		root $site;
		index Default.aspx;
		location /_layouts/15/images/RalleRix/ { alias $site/../src/images/; }
		location /_layouts/images/RalleRix/ { alias $site/../src/images/; }
		location ~ \.(aspx|axd)\$ {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:$((port + 1));
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1)) &
trap "kill $! 2>/dev/null; rm -rf '$run'" EXIT
echo "http://127.0.0.1:$port/"
nginx -c "$run/nginx.conf"
