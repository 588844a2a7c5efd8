#!/bin/bash
# Serves the web application (WwwConf) at http://127.0.0.1:${WEB_PORT:-8080}/WwwConf/ with Debian's
# fastcgi-mono-server4 behind nginx (packages mono-fastcgi-server4, nginx-light).
# Usage: serve-web.sh start | stop
set -u
cd "$(dirname "$0")"
app=$PWD/WwwConf
run=${WEB_RUN:-/tmp/wwwconf-serve}
port=${WEB_PORT:-8080}
fcgi=${WEB_FASTCGI_PORT:-9008}

stop() {
	[ -f "$run/nginx.pid" ] && nginx -p "$run" -c "$run/nginx.conf" -e "$run/error.log" -s stop 2>/dev/null
	[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
	rm -f "$run/nginx.pid" "$run/fastcgi.pid"
}

case "${1:-}" in
start)
	stop
	mkdir -p "$run"
	cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events { }
http {
	access_log $run/access.log;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	proxy_temp_path $run/proxy;
	server {
		listen 127.0.0.1:$port;
		root $app;
		location /WwwConf/ {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass 127.0.0.1:$fcgi;
		}
	}
}
CONF
	(cd "$app" || exit 1; MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/WwwConf:"$app" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 & echo $! > "$run/fastcgi.pid")
	nginx -p "$run" -c "$run/nginx.conf" -e "$run/error.log" || { stop; exit 1; }
	echo "Serving $app at http://127.0.0.1:$port/WwwConf/ (log: $run)"
	;;
stop)
	stop
	;;
*)
	echo "Usage: $0 start | stop" >&2
	exit 2
	;;
esac
